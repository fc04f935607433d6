/*
 * Drives a Sogou browser for the RPA plugin host by turning each action call into calls on a Sogou
 * session object and one bound SogouTab. Create, Acquire and Active bind the tab. Create launches
 * the browser executable and takes the tab held statically by the Sogou class, Acquire searches
 * the tabs by a mode and value, and Active rebinds to the static tab unless this instance has
 * closed. Most other actions need a bound tab and throw a TabNotFound SogouException without one.
 * Element actions first resolve a selector through the static SogouNode helper, and Close or
 * CloseAll clear the tab and stop the shared Sogou state.
 */
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Linq;
using System.Text;
using System.Threading;
namespace CYVARO.RPA.Plugin.Sogou
{
    /// <summary>
    /// Each instance keeps its own session and tab binding, and GetActionBase hands out a fresh
    /// instance with neither.
    /// </summary>
    public class SogouAction:AbActionBase
    {
        public override eGuiType GuiType => eGuiType.UIEleSogouBrowser;

        /// <summary>
        /// Tab id saved by Create, Acquire and Active; Navigate waits on this id rather than
        /// SogouTab.TabId, so both must stay in step.
        /// </summary>
        private int tabId = 0;
        /// <summary>
        /// Session object created by Acquire, Create or Active; Minimized, Maximized, GetTitle,
        /// GetUrl and Navigate need it in addition to the tab.
        /// </summary>
        private Sogou Sogou;
        /// <summary>
        /// The tab that every tab-level action works on; it is null until bound and again after
        /// Close or CloseAll, and while null those actions throw TabNotFound.
        /// </summary>
        private SogouTab SogouTab;
        /// <summary>
        /// Set by Close and CloseAll and never cleared in this class, so after either of them
        /// Active no longer rebinds this instance to the static tab.
        /// </summary>
        private bool isClose = false;
        public override IActionBase GetActionBase(BrowserParams args)
        {
            // The arguments are not used; the new instance starts with no session and no tab.
            return new SogouAction();
        }

        public override string ElementExecutejs(string selector, string scriptCode, string @params)
        {
            // The min_version read from the selector picks the lookup: "1.0" splits the selector
            // into a CSS selector and the remaining selectors, and any other version uses the
            // older single-selector lookup.
            ExtractViewData.SelectCommonProps(selector, out string Title, out string min_version);
            if (min_version.Equals("1.0"))
            {
                string cssSelector = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                // The lookup has to happen before the SogouNode.Executejs call below, which runs
                // the script with the given params.
                SogouNode.GetElementFromSelector(selector, cssSelector, true);
            }
            else
            {
                SogouNode.GetElementFromSelectorOld(selector, true);
            }
            
            return SogouNode.Executejs(scriptCode,@params);
        }

        public override string Acquire(string value, string mode = "title", int index = 1,bool isActive=true)
        {
            try
            {
                // Each call replaces any earlier session with a new one that has a fixed 10000 ms
                // timeout.
                Sogou = new Sogou(10000);


                if (!string.IsNullOrEmpty(mode))
                {
                    // An exact match is tried first; only if it finds nothing is the same value
                    // matched as a regular expression, at the same index.
                    SogouTab = Sogou.Acquire(value, mode, "equal", index);
                    if (SogouTab == null)
                    {
                        SogouTab = Sogou.Acquire(value, mode, "regular", index);
                    }
                }
                else
                {
                    // With no mode, empty search values and index 1 are passed.
                    SogouTab = Sogou.Acquire("", "", "", 1);
                }

                if (SogouTab == null)
                {
                    throw new SogouException(eErrorMessageType.TabNotFound);
                }
                if (isActive)
                {
                    SogouTab.IsActive();
                }
                

                tabId = SogouTab.TabId;
                return Sogou.GetTabDetail(SogouTab.TabId).ToString();
            }
            catch (Exception ex)
            {
                // Every failure, including the TabNotFound thrown above, leaves as a TabNotFound
                // SogouException that keeps the cause as its inner exception.
                throw new SogouException(eErrorMessageType.TabNotFound,ex);
            }
        }

        public override void Active()
        {
            // Active can be the first call on an instance, in which case it creates a session with
            // the 10000 ms timeout.
            if (Sogou == null)
            {
                Sogou = new Sogou(10000);
            }

            if (!isClose)
            {
                // If the static tab is null, SogouTab becomes null while tabId keeps its old
                // value.
                SogouTab = CYVARO.RPA.Plugin.Sogou.Sogou.SogouTab;
                if (SogouTab != null)
                {
                    tabId = SogouTab.TabId;
                }
            }
            
        }

        public override void Close()
        {
            if (SogouTab != null)
            {
                // The tab is closed before the shared Sogou state is stopped; if no tab is bound,
                // Close throws instead.
                SogouTab.Close(0);
                CYVARO.RPA.Plugin.Sogou.Sogou.Stop();
                isClose = true;
                SogouTab = null;
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void CloseAll()
        {
            if (Sogou != null)
            {
                // Needs only a session, not a bound tab; the tabs are closed with a 1000 ms
                // argument before the shared state is stopped.
                Sogou.CloseAll(1000);
                CYVARO.RPA.Plugin.Sogou.Sogou.Stop();
                isClose = true;
                SogouTab = null;
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string Create(string url, int timeout = 1000)
        {
            string fileName = CYVARO.RPA.Plugin.Sogou.Sogou.FindSogouPathInRegistry();
            if (string.IsNullOrEmpty(url))
            {
                WindowCreateProcess.CreateProcess(fileName);
            }
            else
            {
                WindowCreateProcess.CreateProcess(fileName + " \"" + url + "\"");
            }
            SogouNode.url = url;
            try
            {
                // The timeout argument goes to the session, while the load check below always
                // waits 1000 ms.
                Sogou = new Sogou(timeout);
                SogouTab = CYVARO.RPA.Plugin.Sogou.Sogou.SogouTab;
                if (SogouTab != null)
                {
                    // Succeeds only when the static tab exists and loads within that wait; the
                    // window is then maximized, which needs the session created above.
                    if (Sogou.IsLoaded(SogouTab.TabId, 1000))
                    {
                        Maximized();
                        tabId = SogouTab.TabId;
                        return Sogou.GetTabDetail(SogouTab.TabId).ToString();
                    }
                }
                NLogger.Default.Trace("创建Tab对象失败");
                throw new SogouException(eErrorMessageType.CreateBrowserFailed, eComponentType.UIEleSogouBrowser);
            }
            catch (Exception e)
            {
                // Any error, including the CreateBrowserFailed thrown just above, is logged and
                // replaced by a new CreateBrowserFailed exception, so the cause is not passed on.
                NLogger.Default.Error("创建浏览器异常:" + e.Message);
                throw new SogouException(eErrorMessageType.CreateBrowserFailed, eComponentType.UIEleSogouBrowser);
            }
        }

        public override string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // Resolves the selector the same way as ElementExecutejs before ElementDownload is
            // called with the timeout in milliseconds.
            ExtractViewData.SelectCommonProps(selector, out string Title, out string min_version);
            if (min_version.Equals("1.0"))
            {
                string cssSelector = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                SogouNode.GetElementFromSelector(selector, cssSelector, true);
            }
            else
            {
                SogouNode.GetElementFromSelectorOld(selector, true);
            }
            return SogouNode.ElementDownload(saveFile, fileName, timeout);
        }

        public override string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
           // Needs no bound tab; the download goes straight through SogouNode.
           return SogouNode.DownloadUrl(downLoadUrl, saveFile, timeout);

        }

        /// <summary>
        /// title and url are not used; the script runs in the bound tab.
        /// </summary>
        public override string Executejs(string title, string url, string scriptCode, string @params)
        {
            if (SogouTab != null)
            {
                var element = new SogouElement(SogouTab, "");
                // The script text is first assigned to scriptCode in the page and then called in a
                // second run, with a 100 ms pause between the two runs.
                var script = $"scriptCode={scriptCode}";
                element.Executejs(script);
                Thread.Sleep(100);
                if (string.IsNullOrEmpty(@params))
                {
                    return element.Executejs($"scriptCode()");
                }
                else
                {
                    // Each comma-separated param that parses as an int is passed bare and any
                    // other is wrapped in double quotes, e.g. "5,abc" gives scriptCode(5,"abc"); a
                    // param therefore cannot contain a comma itself.
                    var p = @params.Split(',');

                    var sb = new StringBuilder(256);
                    sb.Append("scriptCode(");
                    for (var i = 0; i < p.Length; i++)
                    {
                        int count = 0;
                        if (int.TryParse(p[i], out count))
                        {
                            if (i != p.Length - 1)
                            {
                                sb.Append(count.ToString() + ",");
                            }
                            else
                            {
                                sb.Append(count);
                            }
                        }
                        else
                        {
                            if (i != p.Length - 1)
                            {
                                sb.Append("\"" + p[i] + "\",");
                            }
                            else
                            {
                                sb.Append("\"" + p[i] + "\"");
                            }
                        }

                    }
                    sb.Append(")");
                    return element.Executejs(sb.ToString());
                }
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string GetCookies(string url, string name = null)
        {
            if (SogouTab != null)
            {
                return SogouTab.GetCookies(url, name);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string GetDocument()
        {
            if (SogouTab != null)
            {
                return SogouTab.GetDocument();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string GetScroll()
        {
            if (SogouTab != null)
            {
                
                // The keys scrollTop and scrollLeft are the same ones that Scroll accepts, so the
                // result can be fed back to it.
                var scroll = new JObject
                {
                    {"scrollTop",SogouTab.GetScroll("top")},
                    {"scrollLeft",SogouTab.GetScroll("left")}
                };
                return scroll.ToString();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string GetTabDetail(string value = null)
        {
            if (SogouTab != null)
            {
                return SogouTab.GetTabDetail(value);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string GetTitle()
        {
            if (Sogou != null && SogouTab != null)
            {
                // Needs both the session and the tab; the session reads the title by the tab's id.
                return Sogou.Title(SogouTab.TabId);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string GetUrl()
        {
            if (Sogou != null && SogouTab!= null)
            {
                return Sogou.Url(SogouTab.TabId);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void GoBack()
        {
            if (SogouTab != null)
            {
                SogouTab.GoBack();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void GoForward()
        {
            if (SogouTab != null)
            {
                SogouTab.GoForward();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override bool IsLoaded()
        {
            if (SogouTab != null)
            {
                return SogouTab.IsLoaded();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void Minimized()
        {
            if (Sogou != null)
            {
                Sogou.Minimized();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void Maximized()
        {
            if (Sogou != null)
            {
                Sogou.Maximized();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string Navigate(string url, int timeout = 1000)
        {
            if (Sogou != null && SogouTab != null)
            {
                SogouTab.Navigate(url);
                // The result of the load wait is ignored, so the tab detail is returned even when
                // loading has not finished within timeout.
                Sogou.IsLoaded(tabId, timeout);
                return Sogou.GetTabDetail(SogouTab.TabId).ToString();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void ReLoad()
        {
            if (SogouTab != null)
            {
                SogouTab.Reload();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void RemoveCookie(string url, string name = "")
        {
            if (SogouTab != null)
            {
                SogouTab.RemoveCookie(url, name);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void Screenshot(string savePath = "")
        {
            if (SogouTab != null)
            {
                // The window is found by the title from GetTitle, so a missing session also ends
                // in TabNotFound.
                SogouNode.WebBrowserScreenshot(GetTitle(), savePath);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }

        }

        public override void Scroll(string value)
        {
            if (SogouTab != null)
            {
                try
                {
                    // value must be a JSON object; only its scrollTop and scrollLeft keys are used
                    // and any other key is skipped.
                    var v = JObject.Parse(value);
                    foreach (var item in v)
                    {
                        var x = 0;
                        // A value that is not an integer becomes 0, and any value at or below 0
                        // scrolls nothing; e.g. {"scrollTop":300,"scrollLeft":"x"} scrolls only
                        // the top, to 300.
                        int.TryParse(item.Value.ToString(),out x);
                        if (item.Key == "scrollTop")
                        {
                            if (x > 0)
                            {
                                SogouTab.Scroll("top", x);
                            }
                        }
                        else if (item.Key == "scrollLeft")
                        {
                            if (x > 0)
                            {
                                SogouTab.Scroll("left", x);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parse and scroll errors are logged and rethrown as a plain Exception that
                    // holds only the message.
                    NLogger.Default.Error(e);
                    throw new Exception(e.Message);
                }
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void SetCookie(string url, string value)
        {
            if (SogouTab != null)
            {
                SogouTab.SetCookie(url, value);
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override void Stop()
        {
            if (SogouTab != null)
            {
                SogouTab.Stop();
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override bool Wait(int timeout = 10000)
        {
            if (SogouTab != null)
            {
                // A wait that runs out throws TimeOut, so this method never returns false.
                if (SogouTab.Wait(timeout))
                {
                    return true;
                }
                else
                {
                    throw new SogouException(eErrorMessageType.TimeOut);
                }
            }
            else
            {
                throw new SogouException(eErrorMessageType.TabNotFound);
            }
        }

        public override string StartCapture(string jsPath, string config = null, string url = null)
        {
            // Only config is passed on; jsPath and url are not used.
            return SogouNode.StartCapture(config);
        }

        public override string StartConfig(string jsPath, string config = null, string url = null)
        {
            return SogouNode.StartConfig(jsPath, config, url);
        }

        public override void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height)
        {
            // Always throws, whatever the arguments.
            throw new SogouException(eErrorMessageType.ChromeNotSupport);
        }

        public override bool IsExistTab()
        {
            // Only checks that a tab is bound, not whether the tab is still open in the browser.
            return SogouTab != null;
        }
    }
}
