/*
 * Drives a single browser tab for automation commands and keeps its connection state in the
 * instance fields. Acquire finds an existing tab by title or URL, Create launches the located
 * Chrome executable through a hidden command interpreter and polls until a tab reports completion,
 * and Active re-attaches a client. Each of these fills urlActions and browser. Almost every other
 * command checks those fields first and throws BrowserNotAcquired when they are null, so one of
 * these three must run before it. Close clears the tab and CloseAll clears both fields; after
 * either of them a new Acquire or Create is needed.
 */
namespace BrowserAutomation
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Text;
    using CYVARO.RPA;
    using CYVARO.RPA.ActionLab;
    using CYVARO.RPA.WinAutomation.CommonUtility;
    using CYVARO.RPA.NamedPipeWrapper;
    using CYVARO.RPA.Plugin.Core;
    using Newtonsoft.Json.Linq;
    using BrowserBridge;
    using UiAutomation.Nodes;
    using Elements;
    using Errors;

    /// <summary>
    /// Operator tasks for WebBrowser
    /// </summary>
    internal class BrowserController : IActionBase
    {
        /// <summary>
        /// Session id of the tab found by Acquire or Create. Navigate waits on this id rather than
        /// on browser's own id, so it can point to an earlier tab if browser was replaced by
        /// Active.
        /// </summary>
        private int autoAcquire;
        /// <summary>
        /// Current tab session. It is null until Acquire, Create or Active sets it, and it is set
        /// back to null by Close and CloseAll; most commands test it before acting.
        /// </summary>
        BrowserSession browser;
        /// <summary>
        /// Client that locates tabs and queries their state. It is replaced by Acquire, Create and
        /// Active, and only CloseAll sets it back to null.
        /// </summary>
        BrowserAutomationClient urlActions;
        /// <summary>
        /// Becomes true in Close and CloseAll and is never set back to false here. From then on,
        /// Active refreshes the client but leaves browser as it is.
        /// </summary>
        bool bClosed = false;

        /// <summary>
        /// Execute javascript two arguments
        /// </summary>
        /// <returns>return message</returns>
        public string ElementExecutejs(string jsCommand, string aUrl)
        {
            // Goes straight to the static AutomationGuiNode helper, so it does not require an
            // acquired browser.
            return AutomationGuiNode.InvokeScript(jsCommand, aUrl);
        }

        /// <summary>
        /// Acquire the WebBrowser
        /// </summary>
        /// <param name="t">The title of Browser(title or url)</param>
        /// <param name="s">Find type title or url,default value is title</param>
        /// <param name="a">Auto acquire the Browser(1:Auto 0:manual),Default value is one</param>
        /// <param name="active">Whether to active the browser</param>
        /// <returns></returns>
        public string Acquire(string t, string s = "title", int a = 1, bool active = true)
        {
            // Every failure, including the runtime check and a missing tab, is rethrown as
            // BrowserNotAcquired with the original exception inside.
            try
            {
                AutomationGuiNode.CheckRuntimeEnvironment();

                // Every call builds a new client, dropping any earlier one held in urlActions.
                urlActions = new BrowserAutomationClient(10);

                // Only an exact match with ActionLibStrings.WindowUrl searches by URL, passing t
                // as FindTab's first argument. The default "title", or any other value, passes t
                // as the second argument.
                if (s == ActionLibStrings.WindowUrl)
                {
                    browser = urlActions.FindTab(t,null);
                }
                else
                {
                    browser = urlActions.FindTab(null,t);
                }
                if (active)
                {
                    browser.IsVisible();
                }
                // Stored so that Navigate can later wait on this tab's completion.
                autoAcquire = browser.SessionId;
                return urlActions.GetTabInfo(browser.SessionId).ToString();
            }
            catch (Exception ex)
            {
                throw new CommandException(eErrorMessageType.BrowserNotAcquired, ex);
            }
        }

        /// <summary>
        /// Active the Browser
        /// </summary>
        public void Active()
        {
            if (urlActions != null)
            {
                // With an existing client, it is re-attached with a 1000 argument. Otherwise a new
                // client is built with the same value.
                urlActions.AttachToBrowser(1000);
                if (!bClosed)
                {
                    // The static currentElement is the tab the client is attached to; it is
                    // skipped once bClosed is set.
                    browser = BrowserAutomationClient.currentElement;
                }
            }
            else
            {
                urlActions = new BrowserAutomationClient(1000);
                if (!bClosed)
                {
                    browser = BrowserAutomationClient.currentElement;
                }
            }
        }

        /// <summary>
        /// Close the Browser
        /// </summary>
        public void Close()
        {
            if (browser != null)
            {
                // Only browser is cleared here and urlActions is kept, so GetTitle, GetUrl and
                // Minimized still find a client but then fail the browser check.
                browser.Select(0);
                // StopConnection is static, so it affects the shared client connection, not only
                // this tab.
                BrowserAutomationClient.StopConnection();
                bClosed = true;
                browser = null;
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);

        }

        /// <summary>
        /// CloseAll the Browser
        /// </summary>
        public void CloseAll()
        {
            if (urlActions != null)
            {
                // Requires a client rather than a tab, so it works even after Close has already
                // cleared browser.
                urlActions.ResetSession();
                BrowserAutomationClient.StopConnection();
                bClosed = true;
                browser = null;
                urlActions = null;
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        public void RunShellCommand(string fileName, string arguments, string SrtInput)
        {
            // Starts the interpreter found at CmdRunPath with hidden window and redirected
            // streams. The commands are written to its standard input rather than passed as
            // arguments.
            var proc = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = ActionLibStrings.CmdRunPath,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
            proc.Start();
            // chcp 65001 switches the console code page to UTF-8 so non-ASCII paths and URLs keep
            // their characters.
            proc.StandardInput.WriteLine("@chcp 65001 > null");
            // fileName is the working directory, not an executable; Create passes the folder of
            // the browser executable.
            proc.StandardInput.WriteLine("cd " + fileName);
            proc.StandardInput.WriteLine(arguments + BrowserConstants.MathStr + SrtInput);
            proc.StandardInput.AutoFlush = true;
            // The handle is released without waiting for the written command to finish, so the
            // caller cannot tell whether the launch succeeded. Create therefore sleeps and then
            // polls.
            proc.Close();
            proc.Dispose();
        }

        /// <summary>
        /// Create a Browser
        /// </summary>
        /// <param name="url">The Url of the Browser</param>
        /// <param name="timeOut">Timeout (ms)</param>
        /// <returns></returns>
        public string Create(string url, int timeOut = 1000)
        {
            // Returns the full path of the executable; removing ExeNameArg from it leaves the
            // folder used as the working directory.
            string sReturn = BrowserAutomationClient.LocateChromeExecutable();
            // No per-user install and no registry key: Chrome is not installed.
            if (sReturn == null)
            {
                throw new CommandException(eErrorMessageType.ChromeNotInstalled);
            }
            if (string.IsNullOrEmpty(url))
            {
                // With no URL, only ExeNameArg2 follows the executable name, so the browser opens
                // without a target page.
                RunShellCommand(sReturn.Replace(ActionLibStrings.ExeNameArg, ""), ActionLibStrings.ExeNameArg, ActionLibStrings.ExeNameArg2);
            }
            else
            {
                // Double quotes, CR and LF are stripped before the URL is wrapped in quotes. This
                // keeps the URL a single quoted argument and one command line on the interpreter's
                // input. For example, a"b<CR><LF>c becomes "abc".
                RunShellCommand(sReturn.Replace(ActionLibStrings.ExeNameArg, ""), ActionLibStrings.ExeNameArg, "\"" + url.Replace("\"", "").Replace("\r", "").Replace("\n", "") + "\"" + ActionLibStrings.ExeNameArg2);
            }
            // Gives the launched process a head start before the first connection attempt.
            System.Threading.Thread.Sleep(500);
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // The elapsed time is checked only at the top of the loop. One pass can wait up to
                // 10000 ms for the tab, so with the default timeOut of 1000 the method can run for
                // roughly 10 seconds.
                while (sw.ElapsedMilliseconds <= timeOut)
                {
                    try
                    {
                        // Each attempt builds a fresh client; any exception from building it or
                        // from the wait is swallowed, and the loop tries again.
                        urlActions = new BrowserAutomationClient(1000);
                        browser = BrowserAutomationClient.currentElement;
                        if (browser != null && urlActions.WaitForTabComplete(browser.SessionId, 10000))
                        {
                            sw.Stop();
                            // Runs Maximized while urlActions is set; then the tab id is kept for
                            // Navigate and the tab info is returned as the result.
                            Maximized();
                            autoAcquire = browser.SessionId;
                            return urlActions.GetTabInfo(browser.SessionId).ToString();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (CommandException tx)
            {
                new CommandException(eErrorMessageType.RecognitionLoadPlugin, tx);
                sw.Stop();
            }
            // Reached only when no attempt succeeded before the deadline. The runtime check may
            // throw its own error first; otherwise the caller gets RecognitionCompletionWait.
            AutomationGuiNode.CheckRuntimeEnvironment();
            throw new CommandException(eErrorMessageType.RecognitionCompletionWait);
        }

        /// <summary>
        /// Downloadt the file
        /// </summary>
        /// <param name="element">Control element</param>
        /// <param name="path">File location,Default current directory</param>
        /// <param name="timeOut">Timeout(ms),Default 10000</param>
        /// <returns></returns>
        public string Download(string element = "", string path = "", int timeOut = 10000)
        {
            // Neither download method checks browser; both go to the static helper with the given
            // timeout.
            return AutomationGuiNode.WaitForDownloadedFile(element, path, timeOut);
        }

        /// <summary>
        /// Downloadt the file
        /// </summary>
        /// <param name="url">Set url</param>
        /// <param name="path">File location,Default current directory</param>
        /// <param name="timeOut">Timeout(ms),Default 10000</param>
        /// <returns></returns>
        public string DownloadUrl(string url, string path = "", int timeOut = 10000)
        {
            return AutomationGuiNode.DownloadFileById(url, path, timeOut);
        }

        /// <summary>
        /// Execute javascript
        /// </summary>
        /// <param name="elementType">The tag of the HTML element,for example:div,button...</param>
        /// <param name="elementName">The string of the element attribute(id/class),for example:BaiduSearch-box</param>
        /// <param name="elementAttribute">
        /// The string of the element, 
        /// For example:elementType is div , elementName is testdiv ,elementAttribute is only left Click , 
        /// The value of elementAttribute can be LeftClick,RightClick,LeftDblClick,MouseHover,RightDbClick，EnterSecond ，LeftDbClickNoWait
        /// </param>
        /// <param name="elementId">The integer of elements sequence number, for example:0</param>
        /// <returns></returns>
        public string Executejs(string elementType, string elementName, string elementAttribute, string elementId)
        {
            if (browser != null)
            {
                // A new plugin client is made for each call around the current tab.
                var executionBase = new PluginPipeClient(browser, "");
                // add javascript
                var script = string.Format(BrowserConstants.AddScript, elementAttribute);
                // Injects the script built from elementAttribute first. The 100 ms pause gives it
                // time to take effect before the call that uses it is sent.
                executionBase.ReadQuotedValue(script);
                System.Threading.Thread.Sleep(100);

                // Without an index list, the fixed Exejs call is sent and its reply is returned.
                if (string.IsNullOrEmpty(elementId))
                {
                    return executionBase.ReadQuotedValue(string.Format(BrowserConstants.Exejs));
                }

                // Builds the argument list from the comma-separated values. Each integer is
                // appended bare and any other text is wrapped in single quotes. For "0,abc" the
                // result is Exejs2 + "0" + Exeargum + "'abc'" + Exeargum3.
                var idValues = elementId.Split(',');
                var sb = new StringBuilder(256);
                sb.Append(ActionLibStrings.Exejs2);
                for (var s = 0; s < idValues.Length; s++)
                {
                    var ix = 0;
                    if (int.TryParse(idValues[s], out ix))
                    {
                        // Every value except the last is followed by a separator. After an integer
                        // that is Exeargum; after a quoted value it is Exeargum2, which follows
                        // the text directly.
                        if (s != idValues.Length - 1)
                        {
                            sb.Append(ix + ActionLibStrings.Exeargum);
                        }
                        else
                        {
                            sb.Append(ix);
                        }
                    }
                    else
                    {
                        if (s != idValues.Length - 1)
                        {
                            sb.Append("\'" + idValues[s] + ActionLibStrings.Exeargum2);
                        }
                        else
                        {
                            sb.Append("\'" + idValues[s] + "\'");
                        }
                    }
                }
                // Closes the call text before sending it; the plugin's reply is returned
                // unchanged.
                sb.Append(ActionLibStrings.Exeargum3);
                return executionBase.ReadQuotedValue(sb.ToString());
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Get cookies
        /// </summary>
        /// <param name="domain">Domain name</param>
        /// <param name="path">path</param>
        /// <returns></returns>
        public string GetCookies(string domain, string path = null)
        {
            if (browser != null)
            {
                // The third argument is always null here; domain and path are passed through as
                // given.
                return browser.Invoke(domain, path, null);
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Gets the current screen document source
        /// </summary>
        /// <returns></returns>
        public string GetDocument()
        {
            if (browser != null)
            {
                return browser.GetText();
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Gets the current screen Scroll
        /// </summary>
        /// <returns></returns>
        public string GetScroll()
        {
            if (browser != null)
            {
                // Returns a JSON object whose ScrollX and ScrollY keys hold the results of the two
                // position scripts. Scroll accepts the same keys.
                var scrollJson = new JObject
                {
                    { ActionLibStrings.ScrollX,(JToken)browser.FindElement(ActionLibStrings.ScrollXJs) },

                    { ActionLibStrings.ScrollY,(JToken)browser.FindElement(ActionLibStrings.ScrollYJs) }

                };
                return scrollJson.ToString();
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Gets the current Url
        /// </summary>
        /// <param name="aUrl"></param>
        /// <returns></returns>
        public string GetTabDetail(string aUrl = null)
        {
            if (browser != null)
            {
                // aUrl is passed through unchanged, including null.
                return browser.GetStatus(aUrl);
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Gets the current Title
        /// </summary>
        /// <returns></returns>
        public string GetTitle()
        {
            if (urlActions != null && browser != null)
            {
                // Minimized and Screenshot both use this result to identify the browser window.
                // Because it also needs urlActions, those two fail after Close even if they check
                // only browser.
                return urlActions.GetTabUrl(browser.SessionId);
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Gets the current Url
        /// </summary>
        /// <returns></returns>
        public string GetUrl()
        {
            if (urlActions != null && browser != null)
            {
                return urlActions.GetTabTitle(browser.SessionId);
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Page back
        /// </summary>
        public void GoBack()
        {
            // Delegates to the session's Activate call and returns nothing, so the caller gets no
            // result.
            if (browser != null)
            {
                browser.Activate();
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Page forward
        /// </summary>
        public void GoForward()
        {
            if (browser != null)
            {
                // Calls the session's Close; browser stays set, so later commands still pass the
                // null check.
                browser.Close();
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Determines the current web page already loaded
        /// </summary>
        /// <returns></returns>
        public bool IsLoaded()
        {
            if (browser != null)
            {
                // Returns the session's check directly, without waiting; use Wait to block until
                // the page is ready.
                return browser.CheckCondition();
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Set the browser window as the largest window
        /// </summary>
        public void Maximized()
        {
            if (urlActions != null)
            {
                // Checks only urlActions, not browser; Create calls this right after a tab is
                // found.
                urlActions.ClearBrowserState();
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Set the browser window as minimum
        /// </summary>        
        public void Minimized()
        {
            if (urlActions != null && browser != null)
            {
                var title = GetTitle();
                AutomationGuiNode.CheckRuntimeEnvironment();
                // The window caption is the title plus the MethodsWindowName suffix. FindWindowEx
                // with zero parent and child searches top-level windows, and 2 is the Win32
                // SW_SHOWMINIMIZED command.
                NativeMethods.ShowWindow(NativeMethods.FindWindowEx(0, 0, null, title + ActionLibStrings.MethodsWindowName), 2);
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Go to page by url
        /// </summary>
        /// <param name="sUrl">URL to jump to</param>
        /// <param name="timeOut">Timeout (ms),Default 1000</param>
        /// <returns></returns>
        public string Navigate(string sUrl, int timeOut = 1000)
        {
            if (urlActions != null && browser != null)
            {
                // The wait's boolean result is ignored and the method always returns null. A page
                // that does not finish within timeOut is not reported.
                browser.Open(sUrl);
                urlActions.WaitForTabComplete(autoAcquire, timeOut);
                return null;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Refresh
        /// </summary>
        public void ReLoad()
        {
            if (browser != null)
            {
                browser.Refresh();
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Remove cookie by domain name and cookie name
        /// </summary>
        /// <param name="domain">domain name</param>
        /// <param name="name">cookie name</param>
        public void RemoveCookie(string domain, string name = "")
        {
            if (browser != null)
            {
                browser.Configure(domain, name);
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Print screen
        /// </summary>
        /// <param name="path">Store image path</param>
        public void Screenshot(string path = "")
        {
            if (browser != null)
            {
                // Throws BrowserNotAcquired through GetTitle when urlActions is null, even though
                // browser is set.
                AutomationGuiNode.CaptureScreenshot(GetTitle(), path);
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Vertical/horizontal scrollbar position
        /// </summary>
        /// <param name="xOrYValue">value</param>
        public void Scroll(string xOrYValue)
        {
            if (browser != null)
            {
                try
                {
                    // Expects a JSON object such as one with ScrollX 120 and ScrollY 0. Keys other
                    // than ScrollX and ScrollY are ignored.
                    var rjobject = JObject.Parse(xOrYValue);
                    foreach (var item in rjobject)
                    {
                        var gg = 0;
                        // A value that is not an integer leaves gg at 0.
                        int.TryParse(item.Value.ToString(), out gg);
                        if (item.Key == ActionLibStrings.ScrollX)
                        {
                            // Only positive values are applied. In the example above, X is
                            // scrolled to 120 and Y is left unchanged.
                            if (gg > 0) browser.FindByIndex(ActionLibStrings.ScrollXJs, gg);
                        }
                        else if (item.Key == ActionLibStrings.ScrollY)
                        {
                            if (gg > 0) browser.FindByIndex(ActionLibStrings.ScrollYJs, gg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Invalid JSON or a failing script call is logged in full, then rethrown as a
                    // plain Exception carrying only the message.
                    NLogger.Default.Error(ex);
                    throw new Exception(ex.Message);
                }
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Set the value of the Cookie
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public void SetCookie(string key, string value)
        {
            if (browser != null)
            {
                // Key and value are passed to the session's Update call as given, with no check on
                // either.
                browser.Update(key, value);
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Stop the web page to load
        /// </summary>
        public void Stop()
        {
            if (browser != null)
            {
                // Calls the session's GetName and discards its result.
                browser.GetName();
                return;
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }

        /// <summary>
        /// Waiting for a webpage load 
        /// </summary>
        /// <param name="timeOut">Timeout (ms),Default 10000</param>
        /// <returns></returns>
        public bool Wait(int timeOut = 10000)
        {
            if (browser != null)
            {
                // Returns true or throws: a timeout raises RecognitionCompletionWait, so callers
                // never see false.
                if (browser.WaitForCondition(timeOut))
                {
                    return true;
                }
                throw new CommandException(eErrorMessageType.RecognitionCompletionWait);
            }
            throw new CommandException(eErrorMessageType.BrowserNotAcquired);
        }
    }
}
