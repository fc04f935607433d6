/*
 * Drives the Sogou browser through a request channel, where each request names an action such as
 * tabs.query, tabs.get or tabs.getDetail with a JSON payload and a 5-second timeout. Constructing
 * an instance launches the local automation server if none is running, creates the static
 * connection on first use, then stores the chosen current tab in the static SogouTab that the
 * element helpers read. The Acquire overloads and GetActiveTabID pick a tab from the active tabs
 * first and then from the rest, preferring tabs whose window is focused. windowId belongs to each
 * instance and is refreshed by GetTabDetail(int).
 */
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace CYVARO.RPA.Plugin.Sogou
{
    internal class Sogou
    {
        /// <summary>
        /// 搜狗标签页对象
        /// </summary>
        public static SogouTab SogouTab;
        /// <summary>
        /// 浏览器唯一连接
        /// </summary>
        private static IBrowserConnection conn;
        /// <summary>
        /// 窗口ID
        /// </summary>
        private int windowId = -1;

        public Sogou(int timeout = 10000)
        {
            // The server is checked on every construction, before the connection is created or
            // reused.
            StartServer();

            if (conn == null)
            {
                NLogger.Default.Info("Initialize Sogou Connection");
                conn = new SogouConnection(timeout);

                Start();

                Initial();

            }
            try
            {
                int activeTabId = 0;
                // A non-empty SogouNode.title selects by title and url; otherwise the first active
                // tab is taken. Both lookups return 0 when nothing is found.
                if (!String.IsNullOrEmpty(SogouNode.title))
                {
                    activeTabId = GetActiveTabID(SogouNode.title, SogouNode.url);
                }
                else
                {
                    activeTabId = ActiveTabID();
                }
                NLogger.Default.Trace($"Active TabID is {activeTabId}"); 

                // Zero means no tab, so SogouTab is cleared rather than left pointing at an
                // earlier instance's tab.
                if (activeTabId != 0)
                {
                    SogouTab = new SogouTab(activeTabId, conn);
                }
                else
                {
                    SogouTab = null;
                    NLogger.Default.Trace("Sogou Tab is null");
                }

            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex.Message);
                // The original message is only logged; callers see a generic SOGOU_ERROR.
                throw new SogouException(eErrorMessageType.SOGOU_ERROR);
            }
        }


        /// <summary>
        /// 创建一个新的搜狗标签页对象
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public SogouTab NewTab(string title = null, string url = null)
        {
            // When GetActiveTabID finds nothing, including when both arguments are empty, the new
            // SogouTab is built with id 0.
            SogouTab = new SogouTab(GetActiveTabID(title,url), conn);
            return SogouTab;
        }

        /// <summary>
        /// 获取激活的Tabs的Id 
        /// </summary>
        /// <returns>Tab排序序列</returns>
        public JToken GetActiveTabsId()
        {

            // Passes windowId -1 rather than the field, and yields null when Send returns null.
            var response = conn.Send("tabs.query", new JObject { { "active", true }, { "windowId", -1 } }, 5000);
            return response?.Result.Content;

        }
        /// <summary>
        /// 获取Tab的标题
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns>网页标题</returns> 
        public string Title(int tabId)
        {
            return GetTabDetail(tabId, "title");
        }
        /// <summary>
        /// 获取网页Url
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns>网页Url</returns>
        public string Url(int tabId)
        {
            return GetTabDetail(tabId, "url");
        }

        /// <summary>
        /// 获取Tab的所有ID
        /// </summary>
        /// <returns></returns>
        private PipeResponse GetTabAll()
        {
            // An empty query object asks for every tab, active or not; Acquire uses the result to
            // find ids outside the active set.
            var response = conn.Send("tabs.query", new JObject(),5000);

            return response;
        }

        /// <summary>
        /// 获取标签页详细信息
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public JToken GetTabDetail(int tabId)
        {
            // The first request resolves the tab's window, and that window is stored in the field
            // before the detail request is sent. The returned detail carries the windowdetail
            // object (focused, type) that the Acquire methods and GetActiveTabID test.
            var response = conn.Send("tabs.get", new JObject { { "tabId", tabId }, { "windowId", windowId } },5000);

            windowId = Convert.ToInt32(response.Result.Content["windowId"].ToString());

            response = conn.Send("tabs.getDetail", new JObject { { "tabId", tabId }, { "windowId", windowId } }, 5000);

            return response.Result.Content;
        }

        /// <summary>
        /// 获取网页详细信息
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetTabDetail(int tabId, string value)
        {
            try
            {
                // Sends a single tabs.get request and reads one field, such as title, url or
                // status. Any failure is logged and returns null, so Title, Url and IsLoaded never
                // throw from here.
                var response = conn.Send("tabs.get", new JObject { { "tabId", tabId } }, 5000);
                return response.Result.Content.Value<string>(value);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 关闭搜狗浏览器
        /// </summary>
        /// <param name="timeout"></param>
        public void CloseAll(int timeout = 1000)
        {
            NLogger.Default.Trace("准备关闭 Sogou 浏览器");
            try
            {
                // Any error from the kill is logged and swallowed.
                ProcessKiller.KillProcess("SogouExplorer.exe", "SogouExplorer");
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
            }
        }


        /// <summary>
        /// 判断标签页是否加载完成
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool IsLoaded(int tabId, int timeout = 1000)
        {
            // Polls the status every 100 ms until it reads "complete". The elapsed time is checked
            // only after a poll, so even a timeout of 0 performs one request. With the default
            // 1000 ms that is about ten polls, though each request can itself wait up to 5000 ms.
            var watch = new Stopwatch();
            watch.Start();
            do
            {
                string status = GetTabDetail(tabId, "status");

                NLogger.Default.Trace("网页当前状态" + status);
                if (status == "complete")
                {
                    watch.Stop();
                    return true;
                }
                Thread.Sleep(100);
            } while (watch.ElapsedMilliseconds < timeout);
            watch.Stop();

            return false;
        }

        /// <summary>
        /// 获取网页
        /// </summary>
        /// <param name="title"></param>
        /// <param name="titlePattern"></param>
        /// <param name="url"></param>
        /// <param name="urlPattern"></param>
        /// <param name="supportRegular"></param>
        /// <returns></returns>
        public SogouTab Acquire(string title,string titlePattern, string url,string urlPattern, bool supportRegular = false)
        {
            // Caches tab details for this call only, so a tab seen in both passes is fetched once.
            var tabDetails = new Dictionary<int, JToken>();
            var titlePatternMode = CormpareFactory.GenerateStringMode(titlePattern ?? "");
            var urlPatternMode = CormpareFactory.GenerateStringMode(urlPattern ?? "");
            var tabIdsObj = GetActiveTabsId();
            var tabIds = JsonHelper.ToObject<List<int>>(tabIdsObj.ToString());

            // Active tabs are tried from the end of the returned list backwards.
            tabIds.Reverse();

            SogouTab popup = null;
            SogouTab common = null;

            for (var i = 0; i < 2; i++) //当前激活窗口的标签页查找完成后，再找别的标签页
            {
                foreach (var id in tabIds)
                {
                    JToken tab = GetTabDetail(id, tabDetails);
                    if (tab is null)
                        continue;

                    var b = true;
                    // A null compare mode leaves that field unchecked, so with neither mode every
                    // tab matches.
                    if (!(titlePatternMode is null))
                    {
                        var t = tab.Value<string>("title");
                        b = titlePatternMode.Compare(t, title);
                        // The regex fallback is tried only when the plain comparison fails.
                        if (!b && supportRegular) b = PatternMatcher.RegexMatch(t, title);
                    }
                    if (b && !(urlPatternMode is null))
                    {
                        var u = tab.Value<string>("url");
                        b = urlPatternMode.Compare(u, url);
                        if (!b && supportRegular) b = PatternMatcher.RegexMatch(u, url);
                    }
                    if (b)
                    {
                        // A match in a focused window ends the search at once; otherwise the first
                        // popup match and the first other match are held until the pass ends.
                        if (tab["windowdetail"]["focused"].ToString().ToLower() == "true")
                        {
                            return new SogouTab(id, conn);
                        }
                        else if (tab["windowdetail"]["type"].ToString() == "popup" && popup == null)
                        {
                            popup = new SogouTab(id, conn);
                        }
                        else if (common == null)
                        {
                            common = new SogouTab(id, conn);
                        }
                    }
                }

                if (popup != null || common != null || i == 1) //找到了不再找，或者已经找过第二遍了也不再找
                {
                    // A popup match wins over an ordinary one.
                    return popup ?? common;
                }

                // The second pass reuses the same loop over every tab id that was not among the
                // active ones.
                var allTabIds = JsonHelper.ToObject<List<int>>(GetTabAll().Result.Content.ToString());
                allTabIds.RemoveAll(id => tabIds.IndexOf(id) >= 0);
                tabIds = allTabIds;
            }

            return null;
        }

        private JToken GetTabDetail(int tabId, Dictionary<int, JToken> tabDetails)
        {
            // Passing null skips the cache, and each call goes to the browser.
            if (tabDetails == null) return GetTabDetail(tabId);
            if (!tabDetails.ContainsKey(tabId))
            {
                var detail = GetTabDetail(tabId);
                tabDetails[tabId] = detail;
            }

            return tabDetails[tabId];
        }

        /// <summary>
        /// 根据标题或网址查找
        /// </summary>
        /// <param name="value"></param>
        /// <param name="mode"></param>
        /// <returns>返回对应的tab</returns>
        public SogouTab Acquire(string value, string mode, string pattern = "equal", int index = 1)
        {
            SogouTab popupTab = null;
            SogouTab commonTab = null; 

            var tabDetails = new Dictionary<int, JToken>();
            
            // With a mode, active tabs and then the remaining tabs are matched on the field named
            // by mode, the first index - 1 matches passed over; with no mode, the first focused
            // active tab is returned without any matching.
            if (!String.IsNullOrEmpty(mode))
            {
                JToken data = GetActiveTabsId();

                var activetabIds = JsonHelper.ToObject<List<int>>(data.ToString());

                // Ids are sorted in descending order, so higher ids are checked first.
                activetabIds.Sort();
                activetabIds.Reverse();

                foreach (var value2 in activetabIds)
                {
                    int id = Convert.ToInt32(value2);
                    JToken detail = GetTabDetail(id, tabDetails);
                    NLogger.Default.Info(detail);
                    string title = detail.Value<string>("title");
                    string url = detail.Value<string>("url");

                    ICompareMode<string> comparemode = CormpareFactory.GenerateStringMode(pattern);
                    if (detail != null)
                    {
                        // index counts matches: with index 2 the first match brings it to 1 and is
                        // passed over, and the second brings it to 0 and is taken. After that
                        // every later match also passes, so popupTab ends up as the last focused
                        // match in this order, while commonTab keeps the first match not in a
                        // focused window.
                        if (((mode == "title" && comparemode.Compare(title, value)) || (mode == "url" && comparemode.Compare(url, value))) && --index <= 0)
                        {
                            if (detail["windowdetail"]["focused"].ToString().ToLower() == "true")
                            {
                                popupTab = new SogouTab(id, conn);
                            }
                            else if (commonTab == null)
                            {
                                commonTab = new SogouTab(id, conn);
                            }
                        }
                    }
                }

                if (popupTab != null || commonTab != null)
                {
                    // A focused match is preferred to one in an unfocused window.
                    return popupTab ?? commonTab;
                }
                // This second scan runs only when no active tab was taken, and a mode other than
                // "title" or "url" never matches here.
                var allTabIds = JsonHelper.ToObject<List<int>>(GetTabAll().Result.Content.ToString());

                // index is not reset, so with index 3 and two matches among the active tabs, the
                // first match here is returned.
                allTabIds.RemoveAll(id => activetabIds.IndexOf(id) >= 0);

                allTabIds.Sort();
                allTabIds.Reverse();

                foreach (var value2 in allTabIds)
                {
                    int id = Convert.ToInt32(value2);
                    JToken detail = GetTabDetail(id, tabDetails);
                    string title = detail.Value<string>("title");
                    string url = detail.Value<string>("url");
                    ICompareMode<string> comparemode = CormpareFactory.GenerateStringMode(pattern);
                    switch (mode)
                    {
                        case "title":
                            if (comparemode.Compare(title, value) && --index <= 0) return new SogouTab(id, conn);
                            break;

                        case "url":
                            if (comparemode.Compare(url, value) && --index <= 0) return new SogouTab(id, conn);
                            break;

                        default:
                            break;
                    }
                }
            }
            else
            {
                // With no mode, title and url are not compared at all.
                var allTabIds = JsonHelper.ToObject<List<int>>(GetActiveTabsId().ToString());

                allTabIds.Sort();
                allTabIds.Reverse();

                foreach (var value2 in allTabIds)
                {
                    int id = Convert.ToInt32(value2);
                    JToken detail = GetTabDetail(id, tabDetails);
                    // Each focused tab overwrites popupTab, so the last focused tab in descending
                    // id order is kept, while commonTab holds the highest-id tab outside a focused
                    // window.
                    if (detail["windowdetail"]["focused"].ToString().ToLower() == "true")
                    {
                        popupTab = new SogouTab(id, conn);
                    }
                    else if (commonTab == null)
                    {
                        commonTab = new SogouTab(id, conn);
                    }
                }
            }
            return popupTab ?? commonTab;
        
        }

        /// <summary>
        /// 根据title查找
        /// </summary>
        /// <param name="title"></param>
        /// <returns>返回获取的tab</returns>
        public SogouTab Acquire(string title = null, string url = null)
        {
            title = title ?? "";
            url = url ?? "";
            // An empty title or url gets no pattern and is not compared, and a non-empty one is
            // compared for equality with regex as a fallback. For example, title "News" with a
            // null url checks only the title.
            var titlePattern = string.IsNullOrEmpty(title) ? "" : "equal";
            var urlPattern = string.IsNullOrEmpty(url) ? "" : "equal";
            bool supportRegular = true;

            return Acquire(title, titlePattern, url, urlPattern,supportRegular);
        }

        private void Initial()
        {
        }

        public int ActiveTabID()
        {
            try
            {
                // Uses the field windowId, which is -1 until GetTabDetail(int) has run, and takes
                // the first id returned. An id that doesn't parse leaves tabId at 0, and an
                // exception is logged and returns 0.
                var response = conn.Send("tabs.query", new JObject { { "active", true }, { "windowId", windowId } }, 5000);
                int.TryParse(response?.Result.Content[0].ToString(), out int tabId);
                return tabId;
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        public void Minimized()
        {
            // The response is ignored, so a failed request is not reported.
            conn.Send("windows.minimized", new JObject(), 5000);
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        public void Maximized()
        {
            conn.Send("windows.maximize", new JObject(), 5000);
        }

        /// <summary>
        /// Returns 0 when neither title nor url is given, when the query returns nothing (after a
        /// 200 ms pause), or when any exception occurs. Otherwise it returns a focused match at
        /// once, or else the first unfocused match in reversed order.
        /// </summary>
        public int GetActiveTabID(string title = null, string url = null)
        {
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(url))
            {
                return 0;
            }

            try
            {
                var response = conn.Send("tabs.query", new JObject { { "active", true }, { "windowId", -1 } }, 5000);
                if (!(response is null))
                {
                    var ids = Newtonsoft.Json.Linq.JArray.Parse(response.Result.Content.ToString());
                    var commonTabId = 0;
                    foreach(var id in ids.Reverse())
                    {
                        var tab = GetTabDetail(Convert.ToInt32(id));
                        bool b = true;
                        if (!string.IsNullOrEmpty(title))
                        {
                            // The given title must contain the tab's title, not the other way
                            // round; a tab with an empty title does not match, as every title
                            // holds "".
                            b = !string.IsNullOrEmpty(tab.Value<string>("title")) && title.Contains(tab.Value<string>("title"));
                        }
                        if (b && !string.IsNullOrEmpty(url))
                        {
                            // Both urls are normalised by SogouCommon.CheckPrefix, and the tab's
                            // url must contain the given one.
                            b = SogouCommon.CheckPrefix(tab.Value<string>("url"), true).Contains(SogouCommon.CheckPrefix(url, true));
                        }
                        if(b)
                        {
                            if (tab["windowdetail"]["focused"].ToString().ToLower() == "true")
                            {
                                return Convert.ToInt32(id);
                            }
                            else if (commonTabId == 0)
                            {
                                commonTabId = Convert.ToInt32(id);
                            }
                        }
                    }

                    return commonTabId;
                    
                }
                else
                {
                    NLogger.Default.Trace($"未找到激活的Tab页");
                    Thread.Sleep(200);
                }

            }
            catch(Exception)
            {

            }

            return 0;
        }

        public string ElementFormPoint(Point point)
        {
            try
            {
                // With no current tab this returns null instead of throwing.
                if(!(SogouTab is null))
                {
                    return SogouTab.ElementFormPoint(point);
                }
            }
            catch(SogouException ex)
            {
                // Only SogouException is rewrapped, now tagged with the intelligent-component
                // type; other exceptions pass through unchanged.
                throw new SogouException(eErrorMessageType.UNKNOWN_ERROR, eComponentType.SOGOU_INTELLIGENT_COMPONENT, ex);
            }
            return null;
        }

        /// <summary>
        /// 是否表格组件
        /// </summary>
        /// <param name="elementId"></param>
        /// <param name="tbUid"></param>
        /// <returns></returns>
        public bool GetIsTableName(string elementId, out string tbUid)
        {
            tbUid = string.Empty;
            try
            {
                // Any exception, including one from a null SogouTab, yields false with an empty
                // tbUid.
                tbUid = SogouTab.GetIsTableName(elementId);
                return !string.IsNullOrEmpty(tbUid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Rectangle GetElementBounding(Point point, string elementId)
        {
            if(!(SogouTab is null))
            {
                return SogouTab.GetElementBounding(point, elementId);
            }
            // An empty rectangle stands for "no current tab".
            return new Rectangle();
        }

        public static string FindSogouPathInRegistry()
        {
            try
            {
                // The per-user install under local application data is tried first, then the
                // default value of HKCU\SOFTWARE\SogouExplorer with the exe name appended.
                // OpenSubKey returns null for a missing key, and the resulting failure is reported
                // as SOFT_UNINSTALL.
                string softenInstallationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SogouExplorer\\SogouExplorer.exe");
                if (System.IO.File.Exists(softenInstallationPath))
                    return softenInstallationPath;
                else
                    return Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SogouExplorer").GetValue("").ToString() + @"\SogouExplorer.exe";
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("Sogou未安装" + ex.Message.ToString());
                throw new SogouException(eErrorMessageType.SOFT_UNINSTALL);
            }
        }

        public static void Start()
        {

        }

        public static void Stop()
        {

        }

        public void StartServer()
        {
            try
            {
                // When the base directory ends in a separator, GetParent returns that directory
                // itself, so its Parent is the folder above. A base of ...\app\bin\ therefore
                // looks in ...\app\CYVARO.RPA.BrowserAutomation.
                System.IO.DirectoryInfo info = System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory);

                string targetDir = System.IO.Path.Combine(info.Parent.FullName, "CYVARO.RPA.BrowserAutomation");

                // The server is launched only when no process with its name is running. A failure
                // is logged and not rethrown, so construction goes on without it.
                if (Process.GetProcessesByName("CYVARO.RPA.BrowserAutomationServer").Length < 1)
                {
                    var processStartInfo = new ProcessStartInfo($"{targetDir}\\CYVARO.RPA.BrowserAutomationServer.exe")
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    };

                    Process.Start(processStartInfo);
                }
            }
            catch(Exception)
            {
                NLogger.Default.Error("启动搜狗自动化服务失败");
            }
        }
    }
}
