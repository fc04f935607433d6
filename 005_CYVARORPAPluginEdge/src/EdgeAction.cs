/*
 * Implements the Edge browser actions of AbActionBase and keeps one Edge connection and one
 * current EdgeTab for each instance. Acquire, Create and Active set that connection and tab. Most
 * tab operations check the stored tab, and throw an EdgeException of type get_tab_was_null when it
 * is missing, so one of those three has to run first. Element operations such as ElementExecutejs
 * and Download find their target through EdgeNode, using the selector's version to pick how it is
 * parsed. Close and CloseAll clear the stored state and set isClose, so later Active calls stop
 * adopting the static Edge.edgeTab.
 */
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CYVARO.RPA.Plugin.Edge
{
    public class EdgeAction : AbActionBase
    {
        #region 变量
        /// <summary>
        /// Tab id recorded by Acquire and Create; Active and Navigate leave it unchanged.
        /// </summary>
        int tabId = 0;
        Edge edge;
        EdgeTab edgeTab;
        /// <summary>
        /// Set by Close and CloseAll and never reset in this class; once true, Active reconnects
        /// but keeps edgeTab as it is, which after a close is null.
        /// </summary>
        bool isClose = false;
        public override eGuiType GuiType { get => EdgeNode.DriverGuiType; }
        #endregion


        /// <summary>
        /// Factory for a fresh instance with no connection and no tab; args is not read.
        /// </summary>
        public override IActionBase GetActionBase(BrowserParams args) => new EdgeAction();

        public override string ElementExecutejs(string selector, string scriptCode, string @params)
        {
            // A selector of version "1.0" is split into its CSS part and its extracted selectors;
            // any other version goes through the old lookup. The lookup has to finish before
            // EdgeNode.Executejs, which is given only the script and its params.
            ExtractViewData.SelectCommonProps(selector, out string title, out string version);
            if (version.Equals("1.0"))
            {
                var css = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                EdgeNode.GetElementFromSelector(selector, css, true, false);
            }
            else
            {
                EdgeNode.GetElementFromSelectorOld(selector, true, false);
            }
            return EdgeNode.Executejs(scriptCode, @params);
        }

        public override string Acquire(string value, string mode = "title", int index = 1, bool isActive = true)
        {
            try
            {
                EdgeNode.IsExecution();
                // Acquire connects with Edge(10), while Active and Create use Edge(1000).
                edge = new Edge(10);
                // Matching tries an exact ("equal") match first and falls back to "regular"; for
                // example, Acquire("Home", "title") first looks for a title equal to "Home". An
                // empty mode asks for the first tab with no criteria.
                if (!string.IsNullOrEmpty(mode))
                {
                    edgeTab = edge.Acquire(value, mode, "equal", index);
                    if (edgeTab == null)
                    {
                        edgeTab = edge.Acquire(value, mode, "regular", index);
                    }
                }
                else
                {
                    edgeTab = edge.Acquire("", "", "", 1);
                }
                // This throw and any other failure in the block are rewrapped by the catch below
                // as get_tab_was_null, keeping the cause as the inner exception.
                if (edgeTab == null)
                {
                    throw new EdgeException(eErrorMessageType.get_tab_was_null);
                }

                if (isActive)
                    edgeTab.IsActive();

                tabId = edgeTab.TabId;
                // Returns the tab detail as read through the Edge connection rather than through
                // the tab.
                return edge.GetTabDetail(edgeTab.TabId).ToString();
            }
            catch (Exception e)
            {
                throw new EdgeException(eErrorMessageType.get_tab_was_null, e);
            }
        }
        public override void Active()
        {
            EdgeNode.IsExecution();
            // Reuses an existing connection through ReConnection(1000), or opens a new one. In
            // both cases it adopts the tab held in the static Edge.edgeTab, unless this instance
            // has been closed.
            if (edge != null)
            {
                edge.ReConnection(1000);
                if (!isClose)
                    edgeTab = Plugin.Edge.Edge.edgeTab;
            }
            else
            {
                edge = new Edge(1000);
                if (!isClose)
                    edgeTab = Plugin.Edge.Edge.edgeTab;
            }
        }
        public override void Close()
        {
            // Requires a tab. The edge field stays set, so Maximized, Minimized and CloseAll still
            // find a connection after Close.
            if (edgeTab != null)
            {
                edgeTab.Close(0);
                Edge.Stop();
                this.isClose = true;
                this.edgeTab = null;
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }
        public override void CloseAll()
        {
            // Requires a connection, and clears the connection and the tab together.
            if (edge != null)
            {
                edge.CloseAll(1000);
                Edge.Stop();
                this.isClose = true;
                this.edgeTab = null;
                this.edge = null;
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        /// <summary>
        /// Runs as a fire-and-forget task: the method returns at once and no result or error
        /// reaches the caller.
        /// </summary>
        public void StartProcessByCmd(string path, string processName, string command)
        {
            Task.Run(() =>
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "cmd.exe";
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                // Switches to C: first. A path on another drive switches to its first two
                // characters, for example "D:" for "D:\Tools", before the cd.
                proc.StandardInput.WriteLine("c: ");
                if (path.StartsWith("C:") || path.StartsWith("c:"))
                {
                    proc.StandardInput.WriteLine("cd " + path);
                }
                else
                {
                    var driver = path.Substring(0, 2);
                    proc.StandardInput.WriteLine(driver);
                    proc.StandardInput.WriteLine("cd " + path);
                }
                // The process name and command are joined without a separator, so the command must
                // carry its own leading space: "app.exe" with " --x" gives "app.exe --x".
                proc.StandardInput.WriteLine(processName + command);
                proc.StandardInput.AutoFlush = true;
                proc.Close();
                proc.Dispose();
            });
        }

        public override string Create(string url, int timeout = 1000)
        {
            // Launches the Edge executable found in the registry with --window. Double quotes in
            // the url become %22 so they cannot end the quoted argument: a"b is passed as a%22b.
            var path = Edge.FindEdgePathInRegistry();
            if (string.IsNullOrEmpty(url))
            {
                WindowCreateProcess.CreateProcess(path + " --window");

            }
            else
            {
                WindowCreateProcess.CreateProcess(path + " \"" + url.Replace("\"", "%22") + "\" --window");
            }
            EdgeNode.url = url;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Polls every 100 ms until timeout. Each round opens a new Edge(1000), takes the
            // static tab and returns its detail once loaded. Failures are only logged, and the
            // loop tries again.
            while (stopwatch.ElapsedMilliseconds <= timeout)
            {
                Thread.Sleep(100);
                try
                {
                    EdgeNode.IsExecution();
                    edge = new Edge(1000);
                    edgeTab = Plugin.Edge.Edge.edgeTab;
                    if (edgeTab != null)
                    {
                        if (edge.IsLoaded(edgeTab.TabId, 1000))
                        {
                            stopwatch.Stop();
                            // Maximized throws when edge is null, but edge was assigned in this
                            // same round.
                            Maximized();
                            tabId = edgeTab.TabId;
                            return edge.GetTabDetail(edgeTab.TabId).ToString();
                        }
                        else
                        {
                            NLogger.Default.Trace(logMessage: "创建浏览器失败");
                        }
                    }
                    else
                    {
                        NLogger.Default.Trace(logMessage: "创建Tab对象失败");
                    }

                }
                catch (Exception e)
                {
                    NLogger.Default.Error(logMessage: "创建浏览器异常:" + e.Message);
                }
            }
            // Reached only when no round saw a loaded tab; the error is tagged with the EDGE
            // component.
            EdgeNode.IsExecution();
            throw new EdgeException(eErrorMessageType.wait_for_load_timeout, eComponentType.EDGE);
        }

        public override string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // Same selector handling as ElementExecutejs; the element must be found before
            // EdgeNode.ElementDownload runs.
            ExtractViewData.SelectCommonProps(selector, out string title, out string version);
            if (version.Equals("1.0"))
            {
                var css = ExtractViewData.SelectorCssSelector(selector);
                selector = ExtractViewData.ExtractSelectors(selector);
                EdgeNode.GetElementFromSelector(selector, css, true, false);
            }
            else
            {
                EdgeNode.GetElementFromSelectorOld(selector, true, false);
            }
            return EdgeNode.ElementDownload(saveFile, fileName, timeout);
        }

        public override string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            // Needs no stored tab or connection.
            return EdgeNode.DownloadUrl(downLoadUrl, saveFile, timeout);
        }

        public override string Executejs(string title, string url, string scriptCode, string @params)
        {
            if (edgeTab != null)
            {
                var element = new EdgeElement(edgeTab, "");
                // Defines the script by assigning it to scriptCode in the page, waits 100 ms, and
                // then calls scriptCode with the arguments.
                var code = string.Format("scriptCode={0}", scriptCode);
                element.Executejs(code);
                Thread.Sleep(100);
                if (string.IsNullOrEmpty(@params))
                {
                    return element.Executejs(string.Format("scriptCode()"));
                }
                // Arguments are split on commas; integers are passed bare and everything else in
                // double quotes, so "5,abc" becomes scriptCode(5,"abc"). A comma inside a value
                // splits it into two arguments.
                var list = @params.Split(',');
                var sb = new System.Text.StringBuilder(256);
                sb.Append("scriptCode(");
                for (int i = 0; i < list.Length; i++)
                {
                    var val = 0;
                    if (int.TryParse(list[i], out val))
                    {
                        if (i != list.Length - 1)
                        {
                            sb.Append(val.ToString() + ",");
                        }
                        else
                        {
                            sb.Append(val);
                        }
                    }
                    else
                    {
                        if (i != list.Length - 1)
                        {
                            sb.Append("\"" + list[i] + "\",");
                        }
                        else
                        {
                            sb.Append("\"" + list[i] + "\"");
                        }
                    }
                }
                sb.Append(")");
                return element.Executejs(sb.ToString());
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string GetCookies(string url, string name = null)
        {
            if (edgeTab != null)
            {
                return edgeTab.GetCookies(url, name, null);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string GetDocument()
        {
            if (edgeTab != null)
            {
                return edgeTab.GetDocument();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string GetScroll()
        {
            if (edgeTab != null)
            {
                // Combines the vertical and horizontal offsets into one JSON object with the keys
                // scrollTop and scrollLeft.
                JObject variet = new JObject{
                    {"scrollTop" , edgeTab.GetScroll("top")},
                    {"scrollLeft",edgeTab.GetScroll("left")}
                };
                return variet.ToString();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string GetTabDetail(string value = null)
        {
            if (edgeTab != null)
            {
                return edgeTab.GetTabDetail(value);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string GetTitle()
        {
            // Requires both the connection and the tab, because the title is read from the
            // connection by tab id; Screenshot depends on this.
            if (edge != null && edgeTab != null)
            {
                return edge.Title(edgeTab.TabId);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string GetUrl()
        {
            if (edge != null && edgeTab != null)
            {
                return edge.Url(edgeTab.TabId);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void GoBack()
        {
            if (edgeTab != null)
            {
                edgeTab.GoBack();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void GoForward()
        {
            if (edgeTab != null)
            {
                edgeTab.GoForward();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override bool IsLoaded()
        {
            if (edgeTab != null)
            {
                return edgeTab.IsLoaded();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void Maximized()
        {
            if (edge != null)
            {
                edge.Maximized();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void Minimized()
        {
            if (edge != null)
            {
                edge.Minimized();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override string Navigate(string url, int timeout = 1000)
        {
            if (edge != null && edgeTab != null)
            {
                edgeTab.Navigate(url);
                // Waits on the tab it navigated (a driver that only went through Active has no
                // stored tabId). Its result is ignored, so the detail is returned even when loading
                // timed out.
                edge.IsLoaded(edgeTab.TabId, timeout);
                return edge.GetTabDetail(edgeTab.TabId).ToString();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);

        }

        public override void ReLoad()
        {
            if (edgeTab != null)
            {
                edgeTab.Reload();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void RemoveCookie(string url, string name = "")
        {
            if (edgeTab != null)
            {
                edgeTab.RemoveCookie(url, name);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void Screenshot(string savePath = "")
        {
            if (edgeTab != null)
            {
                // Screenshot passes the current title, so it fails through GetTitle when the
                // connection is missing even though a tab exists.
                EdgeNode.WebBrowserScreenshot(GetTitle(), savePath);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void Scroll(string value)
        {
            if (edgeTab != null)
            {
                try
                {
                    // Only the keys scrollTop and scrollLeft are acted on. Values that are not
                    // integers parse to 0 and, like negatives, cause no scroll:
                    // {"scrollTop":200,"scrollLeft":"x"} scrolls only vertically, by 200.
                    var varList = JObject.Parse(value);
                    foreach (var item in varList)
                    {
                        var val = 0;
                        int.TryParse((item.Value).ToString(), out val);
                        if (item.Key == "scrollTop")
                        {
                            if (val > 0)
                                edgeTab.Scroll("top", val);
                        }
                        else if (item.Key == "scrollLeft")
                        {
                            if (val > 0)
                                edgeTab.Scroll("left", val);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and rethrown as a plain Exception that keeps only the
                    // message.
                    NLogger.Default.Error(logMessage: e);
                    throw new Exception(e.Message);
                }
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void SetCookie(string url, string value)
        {
            if (edgeTab != null)
            {
                edgeTab.SetCookie(url, value);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override void Stop()
        {
            if (edgeTab != null)
            {
                edgeTab.Stop();
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        public override bool Wait(int timeout = 10000)
        {
            if (edgeTab != null)
            {
                // Never returns false; a tab that fails to load within the timeout raises
                // wait_for_load_timeout.
                if (edgeTab.Wait(timeout))
                {
                    return true;
                }
                throw new EdgeException(eErrorMessageType.wait_for_load_timeout);
            }
            else
                throw new EdgeException(eErrorMessageType.get_tab_was_null);
        }

        /// <summary>
        /// Only config is forwarded; jsPath and url do not reach EdgeNode.StartCapture.
        /// </summary>
        public override string StartCapture(string jsPath, string config = null, string url = null) => EdgeNode.StartCapture(config);

        public override string StartConfig(string jsPath, string config = null, string url = null) => EdgeNode.StartConfig(jsPath, config, url);

        /// <summary>
        /// Reports only whether a tab is stored here; the browser is not queried.
        /// </summary>
        public override bool IsExistTab() => edgeTab != null;

        public override void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height)
        {
            // Screen capture is not offered for Edge; every call throws
            // Capture_Unsupported_Browser.
            throw new EdgeException(eErrorMessageType.Capture_Unsupported_Browser);
        }
    }
}
