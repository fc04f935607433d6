/*
 * Drives the browser through a native messaging host process. It finds that host in the current
 * session and opens a pipe connection named after the host's process id. If the host reports a
 * different code id, it pushes the extension's background and content scripts. It then sends named
 * commands such as tabs.query and tabs.get to find tabs, and wraps the chosen id in a
 * Chrome360Tab. The connection and the current tab are static, so all instances share them, and
 * the constructor or ReConnection must run before any method that sends through conn.
 */
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.WindowsAPI;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;

namespace CYVARO.RPA.Plugin.Web360se
{
    class Chrome360
    {
        /// <summary>
        /// Shared current tab. It is set by the constructor, ReConnection, NewTab and the (value,
        /// mode, index) Acquire overload, and read by ElementFormPoint, GetElementBounding and
        /// GetIsTableName; the other Acquire overloads return a new tab without storing it.
        /// </summary>
        public static Chrome360Tab chrome360Tab;
        /// <summary>
        /// Shared connection; it stays null until the first successful construction, and Stop
        /// resets it to null so the next construction or ReConnection connects again.
        /// </summary>
        static IBrowserConnection conn;

        /// <summary>
        /// Starts at -1, the same value GetActiveTabsId sends; GetTabDetail(int) and GetActiveTabID
        /// overwrite it with the window of the last tab they inspected, and ActiveTabID queries the
        /// active tab in that window.
        /// </summary>
        private int windowId = -1;

        /// <summary>
        /// 实例化Chrome360
        /// </summary>
        /// <param name="timeout"></param>
        public Chrome360(int timeout = 10000)
        {
            int pid;
            // The pipe name includes the host's process id, so nothing can connect until that
            // process is found; timeout is in milliseconds.
            bool success = WaitNMHAppear(timeout, out pid);
            if (success)
            {
                // A new connection is made only when none exists or the existing one reports it is
                // disconnected, and each new one is started and then initialised so the host has
                // the current scripts. For a ServiceConnection, reading IsConnected opens a client
                // and can retry for about 1.6 s.
                if (conn == null)
                {
                    NLogger.Default.Info("initialize 360se NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                else if (!conn.IsConnected)
                {
                    NLogger.Default.Info("Reconnection  360se NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                
                try
                {
                    // The ping reply is not examined.
                    ConnectTest();
                    int tabId = 0;
                    // Up to 10 attempts 100 ms apart, plus the 200 ms sleeps inside the lookups,
                    // until a non-zero id comes back. Zero means no tab was found. When the static
                    // Chrome360Node.title is non-empty, the lookup matches by title and URL;
                    // otherwise it takes the active tab of windowId.
                    for (int i = 0; i < 10; i++)
                    {
                        //根据当前URL或title获取到当前TabID
                        if (!string.IsNullOrEmpty(Chrome360Node.title))
                        {
                            tabId = GetActiveTabID(Chrome360Node.title, Chrome360Node.url);
                        }
                        else
                        {
                            tabId = ActiveTabID();
                        }

                        NLogger.Default.Trace($"Active TabID is {tabId}");
                        if (tabId != 0) { break; }
                        System.Threading.Thread.Sleep(100);
                    }

                    if (tabId != 0)
                    {
                        chrome360Tab = new Chrome360Tab(tabId, conn);
                    }
                    else
                    {
                        // Callers must check for a null current tab, which is what they get when
                        // all 10 attempts return 0.
                        chrome360Tab = null;
                        NLogger.Default.Trace("360se Tab is null");
                    }
                }
                catch (Exception ex)
                {
                    // The failure is thrown wrapped, so construction does not complete with
                    // chrome360Tab possibly left at its previous value.
                    throw new Chrome360Exception(eErrorMessageType.BROWSER_OPEN, eComponentType.WEBFORMWEBFORMBROWSER, ex);
                }
            }
            else
            {
                // The constructor still returns normally here, leaving conn and chrome360Tab at
                // their previous values.
                NLogger.Default.Info("360se NativeMessagingHost Not Run");
            }
        }

        /// <summary>
        /// 重新连接
        /// </summary>
        /// <param name="timeout"></param>
        public void ReConnection(int timeout = 10)
        {
            // Follows the constructor's steps but makes one ActiveTabID attempt with no title
            // lookup and does not wrap exceptions; the default timeout is 10 ms.
            int pid;
            bool success = WaitNMHAppear(timeout, out pid);
            if (success)
            {
                if (conn == null)
                {
                    NLogger.Default.Info("have Reconnection 360se NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                else if (!conn.IsConnected)
                {
                    NLogger.Default.Info("again Reconnection  360se NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                ConnectTest();
                int tabId = ActiveTabID();

                // Only a positive id becomes the current tab; 0 from a failed lookup clears it.
                if (tabId > 0)
                {
                    chrome360Tab = new Chrome360Tab(tabId, conn);
                }
                else
                {
                    chrome360Tab = null;
                }
            }
            else
            {
                NLogger.Default.Info("360se NativeMessagingHost Not Run");
            }
        }

        /// <summary>
        /// 新建Tab标签
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        public Chrome360Tab NewTab(string title = null, string url = null)
        {
            // When both arguments are empty or no active tab matches, GetActiveTabID returns 0 and
            // the tab is built with id 0.
            chrome360Tab = new Chrome360Tab(GetActiveTabID(title, url), conn);
            return chrome360Tab;
        }

        /// <summary>
        /// 获取活动页Id
        /// </summary>
        /// <returns></returns>
        public JToken GetActiveTabsId()
        {
            // Asks for the active tabs of all windows and returns the raw reply content, which the
            // Acquire overloads parse as a list of integer tab ids.
            return conn.Send("tabs.query", new JObject()
            {
                {"active", true },
                {"windowId", -1 }
            }, 5000).Result.Content;
        }

        /// <summary>
        /// 返回指定Tab页Title
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public string Title(int tabId)
        {
            // Returns null when the lookup fails, as GetTabDetail(int, string) catches every
            // exception.
            return GetTabDetail(tabId, "title");
        }

        /// <summary>
        /// 返回指定TabURL
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public string Url(int tabId)
        {
            return GetTabDetail(tabId, "url");
        }

        /// <summary>
        /// 直接获取所有TabID
        /// </summary>
        /// <returns></returns>
        private PipeResponse GetTabAll()
        {
            // An empty query object returns the ids of all tabs; Acquire uses it for the pass over
            // tabs that are not active.
            return conn.Send("tabs.query", new JObject(), 5000);
        }

        /// <summary>
        /// 获取Tab详细信息
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public JToken GetTabDetail(int tabId)
        {
            // Takes two round trips: tabs.get finds the tab's window, and tabs.getDetail then
            // fetches the full detail with that window id. The detail includes the windowdetail
            // object that Acquire reads. As a side effect the field windowId changes, which moves
            // the window that ActiveTabID queries.
            PipeResponse parentResponse = conn.Send("tabs.get", new JObject()
            {
                {"tabId", tabId },
                {"windowId", windowId }
            }, 5000);
            windowId = Convert.ToInt32(parentResponse.Result.Content["windowId"].ToString());

            PipeResponse response = conn.Send("tabs.getDetail", new JObject()
            {
                {"tabId", tabId },
                {"windowId", windowId }
            }, 5000);
            return response.Result.Content;
        }

        /// <summary>
        /// 获取Tab详细属性
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetTabDetail(int tabId, string value)
        {
            // One tabs.get with only the tab id, reading a single string property such as title,
            // url or status. Any exception, including a missing reply, is logged and gives null.
            try
            {
                return conn.Send("tabs.get", new JObject()
                {
                    {"tabId", tabId }
                }, 5000).Result.Content.Value<string>(value);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 关闭浏览器
        /// </summary>
        public void CloseAll(int timeout = 1000)
        {
            // Force-kills every process with the browser's image name, then waits for them to go.
            NLogger.Default.Trace("准备关闭360浏览器");
            Stopwatch watch = new Stopwatch();
            watch.Start();
            Process cmd = new Process();
            cmd.StartInfo.FileName = "taskkill";
            cmd.StartInfo.Arguments = "/F /IM 360se.exe";
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.RedirectStandardInput = true; //接受来自调用程序的输入信息 

            cmd.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息

            cmd.StartInfo.RedirectStandardError = true; //重定向标准错误输出 

            cmd.StartInfo.CreateNoWindow = true; //不显示程序窗口
            // The taskkill process is not waited on; the loop below watches for the browser
            // processes to disappear instead, checking once a second for at most 10 s.
            cmd.Start();

            //超时退出关闭浏览器
            while (Process.GetProcessesByName("360se").Length != 0 && watch.Elapsed.TotalMilliseconds < 10000)
            {
                System.Threading.Thread.Sleep(1000);
            }
            // True only when the loop ran out of time. For example, if the processes are gone
            // after 3 s the loop ends at about 3 s and nothing is logged.
            if (watch.Elapsed.TotalMilliseconds > 10000)
            {
                watch.Stop();
                NLogger.Default.Trace("关闭360浏览器超时或异常");
            }
            watch.Stop();
        }

        /// <summary>
        /// 页面载入完毕
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool IsLoaded(int tabId, int timeout = 1000)
        {
            // Polls the tab's status every 100 ms until it reads "complete" or the timeout passes;
            // the do-while checks at least once even with a zero timeout. With the default 1000 ms
            // that is about 10 checks. A failed query gives null, which counts as not loaded.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {
                string tabStatus = GetTabDetail(tabId, "status");
                NLogger.Default.Trace("网页当前状态" + tabStatus);
                if (tabStatus == "complete")
                {
                    sw.Stop();
                    return true;
                }
                System.Threading.Thread.Sleep(100);
            } while (sw.ElapsedMilliseconds < timeout);
            sw.Stop();

            return false;
        }
        
        /// <summary>
        /// Per-call cache. With a null dictionary every call goes to the host; otherwise each tab's
        /// detail is fetched at most once per Acquire call, so the second pass does not query the
        /// same tab again.
        /// </summary>
        private JToken GetTabDetail(int tabId, Dictionary<int, JToken> tabDetails)
        {
            if (tabDetails == null)
            {
                return GetTabDetail(tabId);
            }

            if (!tabDetails.ContainsKey(tabId))
            {
                JToken jToken = GetTabDetail(tabId);
                tabDetails[tabId] = jToken;
            }

            return tabDetails[tabId];
        }

        /// <summary>
        /// 获取指定的TabId - 可复用
        /// </summary>
        /// <param name="value"></param>
        /// <param name="mode"></param>
        /// <param name="pattern"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public Chrome360Tab Acquire(string value, string mode, string pattern = "equal", int index = 1)
        {
            Chrome360Tab activeTab = null, unactiveTab = null;
            Dictionary<int, JToken> tabDetails = new Dictionary<int, JToken>();
            // With a mode, tabs are matched first among the active tabs and then among all the
            // others. Without one, no matching is done and the focused active tab is picked.
            if (!string.IsNullOrEmpty(mode))
            {
                JToken activeTabIds = GetActiveTabsId();
                List<int> activetabIds = JsonHelper.ToObject<List<int>>(activeTabIds.ToString());
                // Sorted and then reversed so that higher ids are tested first, for example 42
                // before 17.
                activetabIds.Sort();
                activetabIds.Reverse();   
                foreach (int tabId in activetabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    JToken tabDetail = GetTabDetail(id, tabDetails);
                    string title = tabDetail.Value<string>("title");
                    string url = tabDetail.Value<string>("url");

                    // In this first pass the value must match the field mode names, and the first
                    // index - 1 matching tabs are passed over. tabDetail is dereferenced before its
                    // null check, so a missing detail throws.
                    ICompareMode<string> compareMode = CormpareFactory.GenerateStringMode(pattern);
                    if (tabDetail != null)
                    {
                        // Counting down index: with index 2 and three matching tabs, the first
                        // match leaves index at 1 and is passed over, and the second brings it to
                        // 0 and is taken. Later matches also pass, because index stays at or below
                        // 0. A later focused match overwrites activeTab, while only the first
                        // unfocused match is kept.
                        if (((mode == "title" && compareMode.Compare(title, value)) || (mode == "url" && compareMode.Compare(url, value))) && --index <= 0)
                        {
                            if (tabDetail["windowdetail"]["focused"].ToString().ToLower() == "true")
                            {
                                activeTab = new Chrome360Tab(id, conn);
                            }
                            else if (unactiveTab == null)
                            {
                                unactiveTab = new Chrome360Tab(id, conn);
                            }
                        }
                    }
                }

                //找到活动窗口
                if (activeTab != null || unactiveTab != null)
                {
                    // A match in the focused window wins over one in an unfocused window.
                    return activeTab ?? unactiveTab;
                }

                //没找到活动窗口--寻找其他窗口
                List<int> nonactivetabIds = JsonHelper.ToObject<List<int>>(GetTabAll().Result.Content.ToString());
                nonactivetabIds.RemoveAll(id => activetabIds.IndexOf(id) >= 0);
                nonactivetabIds.Sort();
                nonactivetabIds.Reverse();
                foreach (int tabId in nonactivetabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    JToken tabDetail = GetTabDetail(id, tabDetails);
                    string title = tabDetail.Value<string>("title");
                    string url = tabDetail.Value<string>("url");
                    ICompareMode<string> compareMode = CormpareFactory.GenerateStringMode(pattern);
                    // The first match left after the skipping is returned at once; a mode other
                    // than "title" or "url" never matches.
                    if (mode== "title" && compareMode.Compare(title, value) && --index <= 0)
                    {
                        return new Chrome360Tab(id, conn);
                    }
                    else if(mode== "url" && compareMode.Compare(url, value) && --index <= 0)
                    {
                        return new Chrome360Tab(id, conn);
                    }
                }
            }
            else
            {
                // No mode: the last focused active tab in descending id order is chosen, otherwise
                // the first unfocused active tab, otherwise null.
                List<int> tabIds = JsonHelper.ToObject<List<int>>(GetActiveTabsId().ToString());

                tabIds.Sort();
                tabIds.Reverse();

                foreach (int tabId in tabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    JToken tabDetail = GetTabDetail(id, tabDetails);

                    if (tabDetail["windowdetail"]["focused"].ToString().ToLower() == "true")
                    {
                        activeTab = new Chrome360Tab(id, conn);
                    }
                    else if (unactiveTab == null)
                    {
                        unactiveTab = new Chrome360Tab(id, conn);
                    }
                }
            }
            return activeTab ?? unactiveTab;
        }

        /// <summary>
        /// 获取指定的TabId
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public Chrome360Tab Acquire(string title = null, string url = null)
        {
            // Null arguments become empty strings, and only a non-empty argument gets the "equal"
            // pattern. The regex fallback is enabled.
            title = title ?? "";
            url = url ?? "";
            string titleCond = string.IsNullOrEmpty(title) ? "" : "equal";
            string urlCond = string.IsNullOrEmpty(url) ? "" : "equal";
            bool supportRegular = true;
            return Acquire(title, titleCond, url, urlCond, supportRegular);
        }

        /// <summary>
        /// 获取指定的TabId - 可复用
        /// </summary>
        /// <param name="title"></param>
        /// <param name="titlePattern"></param>
        /// <param name="url"></param>
        /// <param name="urlPattern"></param>
        /// <param name="supportRegular"></param>
        /// <returns></returns>
        public Chrome360Tab Acquire(string title, string titlePattern, string url, string urlPattern, bool supportRegular = false)
        {
            // Two passes: the first covers the active tabs, highest id first, and the second
            // covers all remaining tabs in the order of the host's reply.
            Dictionary<int, JToken> tabDetails = new Dictionary<int, JToken>();
            ICompareMode<string> titleMode = CormpareFactory.GenerateStringMode(titlePattern ?? "");
            ICompareMode<string> urlMode = CormpareFactory.GenerateStringMode(urlPattern ?? "");

            JToken activeTabIds = GetActiveTabsId();
            List<int> tabIds = JsonHelper.ToObject<List<int>>(activeTabIds.ToString());
            tabIds.Sort();
            tabIds.Reverse();

            Chrome360Tab activeTab = null, unactiveTab = null;
            //下次循环就是查找不活跃的窗口的Tab
            for (int outerIdx = 0; outerIdx < 2; outerIdx++)
            {
                foreach (var tabId in tabIds)
                {
                    JToken tabDetail = GetTabDetail(tabId, tabDetails);
                    if (tabDetail != null)
                    {
                        bool titleOk = true;
                        // A null compare mode counts as a match for that field.
                        if (titleMode != null)
                        {
                            string tabTitle = tabDetail.Value<string>("title");
                            titleOk = titleMode.Compare(tabTitle, title);
                            //补充正则模式,默认部分匹配,注意与加载超时配合
                            if (!titleOk && supportRegular)
                            {
                                // If the plain comparison fails, the requested text is tried as a
                                // regular expression against the tab's title.
                                titleOk = PatternMatcher.RegexMatch(tabTitle, title);
                            }
                        }

                        bool urlOk = true;
                        // The URL is only compared once the title has matched.
                        if (titleOk && urlMode != null)
                        {
                            string tabUrl = tabDetail.Value<string>("url");
                            urlOk = urlMode.Compare(tabUrl, url);
                            //补充正则模式,默认部分匹配,注意与加载超时配合
                            if (!urlOk && supportRegular)
                            {
                                urlOk = PatternMatcher.RegexMatch(tabUrl, url);
                            }
                        }
                        //需要做指定窗口排除,除非指定就是找单独窗口,默认不指定
                        if (titleOk && urlOk)
                        {
                            //主窗口被激活,优先返回
                            if (tabDetail["windowdetail"]["focused"].ToString().ToLower() == "true")
                            {
                                return new Chrome360Tab(tabId, conn);
                            }
                            //记录单独窗口
                            else if (tabDetail["windowdetail"]["type"].ToString() == "popup" && unactiveTab == null)
                            {
                                unactiveTab = new Chrome360Tab(tabId, conn);
                            }
                            //记录主窗口,而且没有记录过,如果后续还有,不用应该没有
                            else if (activeTab == null)
                            {
                                activeTab = new Chrome360Tab(tabId, conn);
                            }
                        }
                    }
                }
                //已经循环过1次非活动窗口了 ,或者找到单独窗口或者主窗口就返回
                if (unactiveTab != null || activeTab != null || outerIdx == 1)
                {
                    return unactiveTab ?? activeTab;
                };

                //循环任务1次非活动窗口
                List<int> nonactiveTabIds = JsonHelper.ToObject<List<int>>(GetTabAll().Result.Content.ToString());
                nonactiveTabIds.RemoveAll(id => tabIds.IndexOf(id) >= 0);
                tabIds = nonactiveTabIds;
            }
            return null;
        }

        /// <summary>
        /// 获取指定的TabId - 可复用
        /// </summary>
        /// <param name="value"></param>
        /// <param name="mode"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public Chrome360Tab Acquire(string value, string mode, int index)
        {
            // index is 1-based over all tabs, in the order of the host's reply. A tab only counts
            // when it matches and IsLoaded sees "complete" within its default 1 s, so each
            // matching tab that has not loaded can add about a second. With index 2, the first
            // counted tab moves i from 1 to 2 and the second is returned. An unknown mode returns
            // null.
            int i = 1;
            //获取所有可访问的TabId集合
            JToken tabIds = GetTabAll().Result.Content;
            if (mode == "title")
            {
                foreach (JToken tabId in tabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    // Title matching uses PatternMatcher.FitsMask, with value as the mask.
                    if (PatternMatcher.FitsMask(GetTabDetail(id, mode), value) && IsLoaded(id))
                    {
                        if (index == i)
                        {
                            return chrome360Tab = new Chrome360Tab(Convert.ToInt32(tabId), conn);
                        }
                        i++;
                    }
                }
            }
            else if (mode == "url")
            {
                foreach (JToken tabId in tabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    // URL matching normalises both sides with CheckPrefix and then tests whether
                    // the tab's URL contains the wanted one.
                    if (Chrome360Common.CheckPrefix(GetTabDetail(id, mode), true).Contains(Chrome360Common.CheckPrefix(value, true)) && IsLoaded(id))
                    {
                        if (index == i)
                        {
                            return chrome360Tab = new Chrome360Tab(Convert.ToInt32(tabId), conn);
                        }
                        i++;
                    }
                }
            }
            return null;
        }

        #region Private Method
        /// <summary>
        /// 初始化代码/加载扩展插件
        /// </summary>
        private void Initial()
        {
            // Asks the host which code id it has loaded and pushes the background and content
            // scripts only when the reply is empty or different. A null reply counts as empty, so
            // the scripts are pushed.
            Chrome360ExtensionProvider chromeExtensionProvider = new Chrome360ExtensionProvider();

            PipeResponse response = conn.Send("getCodeId", new JObject()
            {
                { "codeId", chromeExtensionProvider.CodeId }
            }, 5000);

            if (string.IsNullOrEmpty(response?.Result.Content?.ToString()) || chromeExtensionProvider.CodeId != response?.Result.Content?.ToString())
            {
                conn.Send("init", new JObject()
                {
                    { "code", chromeExtensionProvider.Backgroud }
                }, 5000);

                conn.Send("initContentScript", new JObject()
                {
                    { "code", chromeExtensionProvider.Content }
                }, 5000);
            }
        }

        /// <summary>
        /// 获取当前TabId
        /// </summary>
        /// <returns></returns>
        public int ActiveTabID()
        {
            try
            {
                // Takes the first id the active-tab query returns for windowId. If the text cannot
                // be parsed, TryParse leaves 0, which is returned at once.
                int.TryParse(conn.Send("tabs.query", new JObject()
                {
                    {"active", true },
                    {"windowId", windowId }
                }, 5000).Result.Content[0].ToString(), out int activeTabId);
                return activeTabId;
            }
            catch (Exception) { }
            // Only the exception path gets here, so it sleeps 200 ms and then returns 0.
            System.Threading.Thread.Sleep(200);
            return 0;
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        public void Maximized()
        {
            // No window id is sent, so the host decides which window is maximized.
            conn.Send("windows.maximize", new JObject(), 5000);
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        public void Minimized()
        {
            conn.Send("windows.minimized", new JObject(), 5000);
        }

        /// <summary>
        /// 根据标题和URL返回TabId
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public int GetActiveTabID(string title = null, string url = null)
        {
            //如果标题和地址都为空，则直接返回0
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(url))
            {
                return 0;
            }

            try
            {
                // Both an empty title and an empty URL give 0 before any query is sent.
                PipeResponse activeResponse = conn.Send("tabs.query", new JObject()
                {
                    {"active", true },
                    {"windowId", -1 }//-1，总是先激活窗口
                }, 5000);

                if (activeResponse != null)
                {
                    // When exactly one tab is active it is returned without checking the title or
                    // URL.
                    if (JArray.Parse(activeResponse.Result.Content.ToString()).Count == 1)
                    {
                        return (int)(activeResponse.Result.Content.First);
                    }

                    foreach (JToken tabIds in activeResponse.Result.Content)
                    {
                        // With several active tabs, each tab's detail is fetched, which also sets
                        // windowId to that tab's window.
                        JToken response = GetTabDetail(Convert.ToInt32(tabIds));
                        windowId = response.Value<int>("windowId");

                        // The requested title is the browser window's title, which holds the tab's
                        // title. A tab with an empty title is skipped, as every title holds "".
                        string tabTitle = response.Value<string>("title");
                        if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(tabTitle) && title.Contains(tabTitle))
                        {
                            return Convert.ToInt32(tabIds);
                        }

                        // The URL is tried after the title, on CheckPrefix-normalised text: it
                        // matches when the tab's URL contains the wanted URL.
                        if (!string.IsNullOrEmpty(url) && Chrome360Common.CheckPrefix(response.Value<string>("url"), true).Contains(Chrome360Common.CheckPrefix(url, true)))
                        {
                            return Convert.ToInt32(tabIds);
                        }
                    }
                }
                else
                {
                    NLogger.Default.Trace($"未找到激活的Tab页");
                }

                //当未获取到当前TabId属性时重试
                System.Threading.Thread.Sleep(200);
            }
            catch (Exception) { }
            // 0 means no match or a failure; when nothing matched without an exception, the code
            // has already slept 200 ms.
            return 0;
        }
        #endregion

        #region 元素定位和判别
        /// <summary>
        /// 根据抓取的点信息返回元素Id
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public string ElementFormPoint(Point point)
        {
            try
            {
                // Gives null when there is no current tab. A Chrome360Exception is wrapped again
                // as an undefined error, and other exceptions pass through unchanged.
                return chrome360Tab?.ElementFormPoint(point);
            }
            catch (Chrome360Exception ex)
            {
                throw new Chrome360Exception(eErrorMessageType.UNDEFINED_ERROR, eComponentType.WEBFORMWEBFORMBROWSER, ex);
            }
        }

        /// <summary>
        /// 根据Element Id返回绑定的范围
        /// </summary>
        /// <param name="point"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>
        public System.Drawing.Rectangle GetElementBounding(Point point, string elementId)
        {
            if (chrome360Tab != null)
            {
                return chrome360Tab.GetElementBounding(point, elementId);
            }
            // With no current tab the result is an empty rectangle at the origin.
            return new System.Drawing.Rectangle();
        }
        #endregion //元素定位和判别

        /// <summary>
        /// Checks in order the roaming and local application data folders, the machine App Paths
        /// key and the user App Paths key, and returns the first hit. Any exception gives null with
        /// a warning.
        /// </summary>
        public static string Find360sePathInRegistry()
        {
            string _360;
            try
            {
                string _360Sample0 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"360se\Application\360se.exe"); //检查是否安装了360浏览器
                if (File.Exists(_360Sample0))
                {
                    return _360 = _360Sample0;
                }

                string _360Sample = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"360se\Application\360se.exe");  //检查是否安装了360浏览器
                if (File.Exists(_360Sample))
                {
                    return _360 = _360Sample;
                }
                RegistryKey r = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\360se6.exe", false); //检查是否安装了360浏览器
                if (r != null)
                {
                    return _360 = r.GetValue("").ToString();
                }

                // OpenSubKey returns null for a missing key, so the call on it throws, and the
                // catch turns that into null.
                return _360 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\360se6.exe", false).GetValue("").ToString();
            }
            catch (Exception e)
            {
                NLogger.Default.Warn("Chrome360未安装" + e.Message.ToString());
                _360 = null;
                return _360;
            }
        }

        /// <summary>
        /// 等待NMH出现
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        bool WaitNMHAppear(int timeout, out int pid)
        {
            // Polls the processes of this session until the host appears or the timeout passes.
            // The name is checked again exactly. When the timeout passes, pid is set to 1 and the
            // result is false.
            var watch = new Stopwatch();
            watch.Start();
            while (watch.Elapsed.TotalMilliseconds < timeout)
            {
                var processes = UiCommon.GetProcessesBySessionId("CYVARO.RPA.NativeMessagingHost360");

                foreach (Process p in processes)
                {
                    if (p.ProcessName == "CYVARO.RPA.NativeMessagingHost360")
                    {
                        pid = p.Id;
                        watch.Stop();
                        return true;
                    }
                }
            }
            pid = 1;
            watch.Stop();
            return false;
        }

        /// <summary>
        /// Both methods do nothing while conn is null. Stop also clears conn, so the next
        /// construction builds a new connection.
        /// </summary>
        public static void Start()
        {
            if (conn != null)
            {
                conn.Start();
                NLogger.Default.Info("360se 管道开启");
            }
        }

        public static void Stop()
        {
            if (conn != null)
            {
                conn.Stop();
                conn = null;
                NLogger.Default.Info("360se 管道关闭");
            }
        }

        /// <summary>
        /// 等待NMH关闭
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        static bool WaitNMHDisappear(int timeout)
        {
            var watch = new Stopwatch();
            watch.Start();
            while (watch.ElapsedMilliseconds > timeout)
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (p.ProcessName == "CYVARO.RPA.NativeMessagingHost360")
                    {
                        watch.Stop();
                        return false;
                    }
                }
            }
            watch.Stop();
            return true;
        }

        /// <summary>
        /// A ping whose reply is discarded.
        /// </summary>
        static void ConnectTest()
        {
            conn.Send("ping", new JObject(), 5000);
        }

        /// <summary>
        /// tbUid stays empty unless an id comes back. Any exception, including one thrown because
        /// there is no current tab, gives false.
        /// </summary>
        public bool GetIsTableName(string elementId, out string tbUid)
        {
            tbUid = string.Empty;
            try
            {
                tbUid = chrome360Tab.GetIsTableName(elementId);
                return !string.IsNullOrEmpty(tbUid);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
