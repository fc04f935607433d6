/*
 * Drives Internet Explorer windows over COM for browser automation. `Acquire` or `Create` binds
 * the instance to one `IWebBrowser2` in `m_wb` and its `IHTMLDocument2` in `m_doc`. Most other
 * methods then act on those two fields, so one of the two must run first, and methods that
 * dereference the fields directly fail if neither has. Windows are found through the shell window
 * list (`ShellWindowsClass`), through the document finder, or both, and each bind injects a helper
 * script into the page. `CloseAll` works without any binding: it quits IE windows and then kills
 * `iexplore.exe`.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AutomationErrors;
using BrowserLookup;
using CYVARO.RPA.BrowserModels;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.IE.Core;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;
using MSHTML;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SHDocVw;

namespace CYVARO.RPA.Plugin.IE
{
    public partial class IEAction : AbActionBase
    {
        /// <summary>
        /// Matches from `Acquire`'s fallback search. Only `Acquire` reads it, and it keeps the list
        /// from the last fallback run.
        /// </summary>
        private List<IWebBrowser2> ieInstances;
        /// <summary>
        /// The bound browser. `Close`, `GoBack`, `Navigate`, `Maximized` and similar methods use it
        /// without a null check.
        /// </summary>
        private IWebBrowser2 m_wb;
        private IHTMLDocument2 m_doc;
        /// <summary>
        /// A single `TabInfo` is reused; `RetunBrowserInfo` overwrites all three fields on each
        /// call, so the object only ever reflects the latest browser reported.
        /// </summary>
        private TabInfo browserVM;

        public override eGuiType GuiType => eGuiType.IE;

        public IEAction()
        {
            browserVM = new TabInfo();
        }

        /// <summary>
        /// Serializes the window handle as `id`, the page title as `title` and the address as
        /// `url`; for example, HWND 1234 becomes `"id":"1234"`.
        /// </summary>
        private string RetunBrowserInfo(IWebBrowser2 m)
        {
            browserVM.id = m.HWND.ToString();
            browserVM.title = m.LocationName;
            browserVM.url = m.LocationURL;
            return JsonConvert.SerializeObject(browserVM);
        }

        public override IActionBase GetActionBase(BrowserParams args)
        {
            return new IEAction();
        }

        /// <summary>
        /// The document finder's result is accepted only if its title or URL regex-matches `value`,
        /// whatever `mode` is. Otherwise the shell window list is searched. There, `index` acts
        /// only as a minimum match count, and the last match is bound: with `index` 2 and three
        /// matches, the third window is chosen.
        /// </summary>
        public override string Acquire(string value, string mode = "title", int index = 1, bool isActive = true)
        {
            m_doc = IeDocumentLocator.IeDocumentFinder.FindDocument(value, mode, "IE", index);
            if (m_doc != null
                && (PatternMatcher.RegexMatch(m_doc.title, value)
                    || PatternMatcher.RegexMatch(m_doc.url, value)))
            {
                m_wb = BrowserFinder.GetParentWindow(m_doc);
            }
            else
            {
                // Any mode other than "title" or "url" takes every shell window unfiltered, so the
                // last one in the list is bound.
                if (mode.Equals("title"))
                {
                    // In "title" mode the fallback filters on `LocationName` (the page title), and
                    // "url" mode below filters on `LocationURL`. Both accept either a plain substring
                    // or a regex match.
                    ieInstances =
                        new ShellWindowsClass()
                            .Cast<IWebBrowser2>()
                            .Where(x => x.LocationName.Contains(value) ||
                                        PatternMatcher.RegexMatch(x.LocationName, value)).ToList();
                }
                else if (mode.Equals("url"))
                {
                    ieInstances =
                        new ShellWindowsClass()
                            .Cast<IWebBrowser2>()
                            .Where(x => x.LocationURL.Contains(value) ||
                                        PatternMatcher.RegexMatch(x.LocationURL, value)).ToList();
                }
                else
                {
                    ieInstances = new ShellWindowsClass().Cast<IWebBrowser2>().ToList();
                }

                // Fewer matches than `index`, including zero, raises an Acquire error before any
                // field is dereferenced.
                if (ieInstances != null && ieInstances.Count >= index)
                {
                    m_wb = ieInstances.LastOrDefault();
                }
                else
                {
                    throw new AutomationException(eErrorMessageType.Acquire);
                }

                // A bound window whose document is not an HTML document also fails the acquire;
                // `m_wb` stays set to that window even so.
                m_doc = m_wb.Document as IHTMLDocument2;
                if (m_doc == null)
                {
                    throw new AutomationException(eErrorMessageType.Acquire);
                }
            }

            // Both the finder path and the fallback path reach this injection, so every successful
            // acquire leaves the page's window prepared before activation and before the info is
            // returned.
            Core.Utils.InjectJavaScript(m_doc.parentWindow);
            if (isActive)
            {
                Active();
            }

            return RetunBrowserInfo(m_wb);
        }

        /// <summary>
        /// Does nothing when no browser is bound; focus failures are logged and swallowed, so
        /// callers cannot tell whether activation worked.
        /// </summary>
        public override void Active()
        {
            try
            {
                if (m_wb != null)
                {
                    IeActivation.IeWindowActivator windowFocus = new IeActivation.IeWindowActivator((IntPtr)m_wb.HWND);
                    windowFocus.Focus(m_wb.LocationURL);
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error($"Window switch failed Active{e}");
            }
        }

        public override void Close()
        {
            m_wb.Quit();
        }

        /// <summary>
        /// Runs in two stages. First each shell window with an HTML document is asked to quit; an
        /// exception ends that loop and is only logged. Then `iexplore.exe` is force-killed and the
        /// method polls until no such process remains.
        /// </summary>
        public override void CloseAll()
        {
            try
            {
                foreach (var window in new ShellWindowsClass().Cast<IWebBrowser2>())
                {
                    if (window.Document is IHTMLDocument2 && window != null)
                    {
                        window.Quit();
                    }
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error($"FindIE closeall{e}");
            }

            NLogger.Default.Trace("close IE webbrowser");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.Arguments = "/C taskkill /f /im iexplore.exe";
                p.StartInfo.UseShellExecute = false;
                // The three redirects pair with `UseShellExecute = false`; no output is read back,
                // and the wait below relies only on the process list.
                p.StartInfo.RedirectStandardInput = true; //接受来自调用程序的输入信息
                p.StartInfo.RedirectStandardOutput = true; //由调用程序获取输出信息
                p.StartInfo.RedirectStandardError = true; //重定向标准错误输出
                p.StartInfo.CreateNoWindow = true;
                p.Start();
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }

            // Polls once a second for at most 10 seconds; if the processes are gone after 3
            // seconds, the loop ends after about 3 or 4 sleeps.
            while (Process.GetProcessesByName("iexplore").Length != 0 &&
                   stopwatch.Elapsed.TotalMilliseconds < 10000)
            {
                Thread.Sleep(1000);
            }

            // The timeout is judged only by elapsed time, so a wait that ran past 10 seconds
            // throws.
            if (stopwatch.Elapsed.TotalMilliseconds > 10000)
            {
                stopwatch.Stop();
                NLogger.Default.Trace("Close IE browser timeout");
                throw new AutomationException(eErrorMessageType.CloseBrowser);
            }

            stopwatch.Stop();
        }

        public override string Create(string url, int timeout = 1000)
        {
            // The browser command is read from the default value of the machine-wide http open
            // handler. If the key is missing, `iePath` is null and the command line starts with
            // the switches alone. `-nomerge` and `-k` are IE switches for a separate session and
            // kiosk mode.
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\http\shell\open\command", false);
            var iePath = key?.GetValue(null) as string;
            if (string.IsNullOrEmpty(url))
            {
                WindowCreateProcess.CreateProcess($@"{iePath} -nomerge -k");
            }
            else
            {
                WindowCreateProcess.CreateProcess($@"{iePath} -nomerge -k {url}");
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            m_doc = null;
            // Tries every 500 ms until `timeout`; the default of 1000 gives about two attempts.
            // COM and other exceptions are logged and the loop goes on.
            while (sw.ElapsedMilliseconds <= timeout)
            {
                try
                {
                    Thread.Sleep(500);
                    var listWb = new ShellWindowsClass().Cast<IWebBrowser2>().ToList();
                    // The last shell window is taken as the new browser. `Last` throws on an empty
                    // list, which the catch below logs before the next retry.
                    m_wb = listWb != null ? listWb.Last() : null;
                    if (m_wb != null && m_wb.ReadyState != tagREADYSTATE.READYSTATE_COMPLETE)
                    {
                        // Skips this attempt while the page is still loading.
                        continue;
                    }

                    // `m_doc` is filled only when empty; it is cleared before the loop, so a
                    // document kept from an earlier `Acquire` or `Create` on this instance is replaced.
                    if (m_doc == null)
                    {
                        m_doc = m_wb.Document as IHTMLDocument2;
                    }

                    if (m_doc != null)
                    {
                        if (m_wb != null)
                        {
                            NLogger.Default.Error("Create IE web page succeeds");

                            // The window is maximized before injection and before its info is
                            // returned.
                            Maximized();
                            sw.Stop();
                            var wr = FindWebWindow.WebParentWindow(m_doc as HTMLDocument);
                            if (wr != null)
                            {
                                Core.Utils.InjectJavaScript(wr);
                            }

                            return RetunBrowserInfo(m_wb);
                        }
                    }
                    else
                    {
                        // When the new window has no HTML document, the finder is tried with the
                        // URL in title mode. On the next pass, `m_doc` is no longer null, so that
                        // document is used with whichever window is last then.
                        try
                        {
                            m_doc = IeDocumentLocator.IeDocumentFinder.FindDocument(url, "title", "IE", 1);
                        }
                        catch (Exception e)
                        {
                            NLogger.Default.Error($"IEAction Create SelectWindow error:{e}");
                        }
                    }

                    NLogger.Default.Error($"{url}url error");
                }
                catch (COMException e)
                {
                    NLogger.Default.Error($"IE get webBrowser exception:{e}");
                }
                catch (Exception e)
                {
                    NLogger.Default.Error($"IE get webBrowser exception:{e}");
                }
            }

            // Reaching the timeout without a loaded document raises a Create error for the browser
            // component.
            sw.Stop();
            throw new AutomationException(eErrorMessageType.CreateException, eComponentType.Browser);
        }

        /// <summary>
        /// The frame or view named by the selector must be selected first; `ExecuteScript` then
        /// runs against that selection. IFrame selectors use the CSS-selector overload only when
        /// one is present.
        /// </summary>
        public override string ElementExecutejs(string selector, string scriptCode, string @params)
        {
            string frameUrl = null, controlType = null;
            ExtractViewData.SelectCommonProps(selector, out frameUrl, out controlType);

            if (controlType.Equals(uiMode.IFrame.ToString()))
            {
                string cssSelector = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                if (string.IsNullOrEmpty(cssSelector))
                {
                    ScriptRunner.SelectFrame(selector, true, 1, false);
                }
                else
                {
                    ScriptRunner.SelectFrame(selector, cssSelector, true, 1, false);
                }
            }
            else
            {
                ScriptRunner.SelectView(selector, true, false, false, false);
            }

            return ScriptRunner.ExecuteScript(scriptCode, @params);
        }

        public override string Executejs(string title, string url, string scriptCode, string @params)
        {
            return ScriptRunner.ExecuteScript(title, url, scriptCode, @params);
        }

        /// <summary>
        /// Returns a JSON array, and an empty one when no browser is bound or reading fails. For
        /// example, "a=1; b" gives `[{"name":"a","value":"1"},{"value":" b"}]`: an entry without
        /// '=' gets only a value.
        /// </summary>
        public override string GetCookies(string url, string name = null)
        {
            JArray ja = new JArray();
            try
            {
                if (m_wb != null)
                {
                    string doc = ((IHTMLDocument2)m_wb.Document).cookie;
                    // Cookies are split on ';' and then each pair at its first '=', so in "a=b=c"
                    // the value is "b=c". Names keep any leading space left after the ';'.
                    string[] cookies = doc.Split(';');
                    foreach (string cookie in cookies)
                    {
                        string[] cookieValue = cookie.Split(new[] { '=' }, 2);
                        if (cookieValue.Count() > 1)
                        {
                            var pair = new { name = cookieValue[0], value = cookieValue[1] };
                            ja.Add(JsonConvert.DeserializeObject(JsonHelper.ToJson(pair)));
                        }
                        else
                        {
                            var holder = new { value = cookieValue[0] };
                            ja.Add(JsonConvert.DeserializeObject(JsonHelper.ToJson(holder)));
                        }
                    }

                    return JsonHelper.ToJson(ja);
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }

            return JsonHelper.ToJson(ja);
        }

        public override string GetDocument()
        {
            // Throws when nothing has been acquired or created, because `m_doc` is then null.
            return m_doc.body.innerHTML;
        }

        /// <summary>
        /// Returns `{"x":…,"y":…}` from the page's script functions, with an empty string where a
        /// call gives null, or null when no document is bound.
        /// </summary>
        public override string GetScroll()
        {
            if (m_doc != null)
            {
                var jo = new JObject();
                var htmlWindow2 = FindWebWindow.WebWindow(m_doc.parentWindow);
                jo.Add("x", Core.Utils.InvokeScript(htmlWindow2, "getScroll", "getScrollLeft") ?? "");
                jo.Add("y", Core.Utils.InvokeScript(htmlWindow2, "getScroll", "getScrollTop") ?? "");
                return jo.ToString();
            }

            return null;
        }

        public override string GetTabDetail(string value = null)
        {
            return RetunBrowserInfo(m_wb);
        }

        public override string GetTitle()
        {
            return m_wb.LocationName;
        }

        public override string GetUrl()
        {
            return m_wb.LocationURL;
        }

        public override void GoBack()
        {
            m_wb.GoBack();
        }

        public override void GoForward()
        {
            m_wb.GoForward();
        }

        /// <summary>
        /// `Wait` makes the same check as this method and returns at once; its `timeout` is not
        /// used.
        /// </summary>
        public override bool IsLoaded()
        {
            return m_wb != null && m_wb.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE;
        }

        public override void Maximized()
        {
            // 3 is the Win32 `SW_MAXIMIZE` show command; 2 below is `SW_SHOWMINIMIZED`.
            NativeMethods.ShowWindow((IntPtr)m_wb.HWND, 3);
        }

        public override void Minimized()
        {
            NativeMethods.ShowWindow((IntPtr)m_wb.HWND, 2);
        }

        /// <summary>
        /// Starts navigation and returns without waiting for the load; `timeout` is not used.
        /// </summary>
        public override string Navigate(string url, int timeout = 1000)
        {
            m_wb.Navigate(url, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            return RetunBrowserInfo(m_wb);
        }

        public override void ReLoad()
        {
            m_wb.Refresh();
        }

        /// <summary>
        /// Copies the given screen rectangle into a bitmap of the same size and writes it to
        /// `picPath`. Any failure, including a zero-sized rectangle or a bad path, is rethrown as a
        /// screenshot error.
        /// </summary>
        public static void Screenshot(Rectangle rectangle, string picPath)
        {
            try
            {
                using (Bitmap myBitmap = new Bitmap(rectangle.Width, rectangle.Height))
                {
                    using (Graphics myGraphics = Graphics.FromImage(myBitmap))
                    {
                        myGraphics.CopyFromScreen(rectangle.X, rectangle.Y, 0, 0, rectangle.Size);
                    }

                    myBitmap.Save(picPath);
                }
            }
            catch (Exception e)
            {
                throw new AutomationException(eErrorMessageType.ScreenShot_ELESETCAPTION, e);
            }
        }

        public override void Screenshot(string savePath = "")
        {
            // The rectangle is relative to the page viewport, so it is offset by the viewport's
            // screen position before capture.
            var rect = (m_doc.body as IHTMLElement2).getBoundingClientRect();
            var win = (IHTMLWindow3)m_doc.parentWindow;
            // For example, with `screenLeft` 100 and a body rectangle from 0 to 800 wide, the
            // capture starts at x 100 with width 800.
            Screenshot(new Rectangle(win.screenLeft + rect.left, win.screenTop + rect.top, rect.right - rect.left, rect.bottom - rect.top), savePath);
        }

        /// <summary>
        /// Expects JSON such as {"x":200,"y":0}. Only keys "x" and "y" with positive integer values
        /// scroll; zero, negative, non-integer values and other keys are skipped. Errors are logged
        /// and rethrown as a plain `Exception` carrying the same message.
        /// </summary>
        public override void Scroll(string value)
        {
            try
            {
                foreach (var sp in JObject.Parse(value))
                {
                    int val = 0;
                    if (int.TryParse(sp.Value.ToString(), out val))
                    {
                        if (sp.Key == ScrollDirection.x.ToString())
                        {
                            if (val > 0)
                                Core.Utils.InvokeScript(FindWebWindow.WebWindow(m_doc.parentWindow), "scrollStep",
                                    "", "getScrollLeft", val.ToString());
                        }
                        else if (sp.Key == ScrollDirection.y.ToString())
                        {
                            if (val > 0)
                                Core.Utils.InvokeScript(FindWebWindow.WebWindow(m_doc.parentWindow), "scrollStep",
                                    "", "getScrollTop", val.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Writes a single `name=value` cookie with `path=/` from the JSON fields "name" and
        /// "value"; `url` is not used. The JSON is parsed before the binding check, so malformed
        /// input throws even when no browser is bound.
        /// </summary>
        public override void SetCookie(string url, string value)
        {
            JObject jo = JObject.Parse(value);
            if (m_wb != null)
            {
                ((IHTMLDocument2)m_wb.Document).cookie = string.Format("{0}={1}; path=/;", jo["name"], jo["value"]);
            }
        }

        public override void Stop()
        {
            m_wb.Stop();
        }

        public override bool Wait(int timeout = 10000)
        {
            if (m_wb != null && m_wb.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Not supported for IE: every call throws a UI-element error.
        /// </summary>
        public override void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover,
            int height)
        {
            throw new AutomationException(eErrorMessageType.UIElementInvalid);
        }
    }
}
