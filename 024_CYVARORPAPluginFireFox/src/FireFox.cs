/*
 * Drives a Firefox browser through a native messaging host process. It finds that process, opens a
 * connection to it and injects extension code when the host reports a different code id. It then
 * sends named commands such as "tabs.query", "tabs.get" and "tabs.getDetail" and reads their JSON
 * replies from Result.Content. The connection and the current tab are static, so every FireFox
 * instance shares them. Constructing an instance or calling ReConnection runs the steps in order:
 * find the host, GetConnection, Start, Initial, ping, then resolve the active tab. The Acquire
 * overloads search the tab ids the host returns, fetch each tab's details and rank matches by
 * whether their window is focused.
 */
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using System.Linq;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// Instances hold only the window id last read by GetTabDetail(int) or GetActiveTabID; the
    /// connection and current tab live in the static fields.
    /// </summary>
    public class FireFox
    {
        /// <summary>
        /// 窗体id唯一码
        /// </summary>
        private int windowId = -1;
        /// <summary>
        /// Current tab shared by all instances. It is set by the constructor, ReConnection, NewTab
        /// and Acquire(value, mode, index), and read by ElementFormPoint, GetElementBounding and
        /// GetIsTableName. It is null when no active tab id was found.
        /// </summary>
        public static FireFoxTab chromeTab;
        /// <summary>
        /// Shared connection to the native messaging host; null before the first connect and after
        /// Stop.
        /// </summary>
        private static IBrowserConnection conn;

        /// <summary>
        /// When the host process is found, a new connection is made only if none exists or the old
        /// one reports it is disconnected; otherwise the existing one is reused. The ping and tab
        /// lookup run on every construction. When the host is not found, nothing is connected and
        /// chromeTab keeps whatever value it had.
        /// </summary>
        public FireFox(int timeout = 10)
        {
            if (WaitNMHAppear(timeout, out var pid))
            {
                if (conn == null)
                {
                    NLogger.Default.Info($"initialize FireFox NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                else if (!conn.IsConnected)
                {
                    NLogger.Default.Info($"Reconnection  FireFox NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                try
                {
                    // Pinging first makes a dead pipe fail here, where it is wrapped as a plugin
                    // error, instead of later in the tab lookup.
                    ConnectTest();
                    var activetabId = 0;
                    // Up to ten attempts 100 ms apart, about one second plus the time of the
                    // calls, since the host may not report an active tab at once. With
                    // FireFoxNode.title set, the tab is looked up by that title and
                    // FireFoxNode.url; otherwise the first active tab id is taken. An id of 0
                    // means not found.
                    for (int i = 0; i < 10; i++)
                    {
                        if (!string.IsNullOrEmpty(FireFoxNode.title))
                        {
                            activetabId = GetActiveTabID(FireFoxNode.title, FireFoxNode.url);
                        }
                        else
                        {
                            activetabId = ActiveTabID();
                        }
                        NLogger.Default.Trace($"Active TabID is {activetabId}");

                        if (activetabId != 0)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    if (activetabId != 0)
                    {
                        chromeTab = new FireFoxTab(activetabId, conn);
                    }
                    else
                    {
                        chromeTab = null;
                        NLogger.Default.Trace("FireFox Tab is null");
                    }
                }
                catch (Exception e)
                {
                    // A failed ping or lookup is raised to the caller.
                    throw new FireFoxException(eErrorMessageType.PluginError, eComponentType.WebBrowser, e);
                }
            }
            else
            {
                NLogger.Default.Info($"FireFox NativeMessagingHost Not Run");
            }
        }

        /// <summary>
        /// Same connect sequence as the constructor, but the tab comes from ActiveTabID in one
        /// attempt with no retry, and exceptions from the ping or lookup reach the caller
        /// unwrapped.
        /// </summary>
        public void ReConnection(int timeout = 10)
        {
            if (WaitNMHAppear(timeout, out var pid))
            {
                if (conn == null)
                {
                    NLogger.Default.Info($"have Reconnection FireFox NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                else if (!conn.IsConnected)
                {
                    NLogger.Default.Info($"again Reconnection  FireFox NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    Initial();
                }
                ConnectTest();
                var activetabId = ActiveTabID();
                // ActiveTabID returns 0 when it finds nothing, so only a positive id is wrapped.
                if (activetabId > 0)
                    chromeTab = new FireFoxTab(activetabId, conn);
                else
                    chromeTab = null;
            }
            else
            {
                NLogger.Default.Info($"FireFox NativeMessagingHost Not Run");
            }
        }

        /// <summary>
        /// 新建 Tab
        /// </summary>
        /// <param name="title">title 标题</param>
        /// <param name="url">url 地址</param>
        /// <returns></returns>
        public FireFoxTab NewTab(string title = null, string url = null)
        {
            // No tab is opened here. The id comes from GetActiveTabID, which is 0 when both
            // arguments are empty or no active tab matches, and the result also replaces the
            // shared chromeTab.
            chromeTab = new FireFoxTab(GetActiveTabID(title, url), conn);
            return chromeTab;
        }

        /// <summary>
        /// 获取激活的标签ID
        /// </summary>
        /// <returns></returns>
        public JToken GetActiveTabsId()
        {
            // The reply content is a JSON array of tab ids; the Acquire overloads parse it into a
            // list of ints.
            var result = conn.Send("tabs.query", new JObject { ["active"] = true }, 5000);
            return result.Result.Content;
        }

        /// <summary>
        /// 返回网页的title值
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns>发送过来的json数据</returns>
        public string Title(int tabId)
        {
            // One "tabs.get" round trip per call; null when the request or the read fails.
            return GetTabDetail(tabId, "title");
        }

        /// <summary>
        /// 返回指定tab窗口的url信息
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public string Url(int tabId)
        {
            return GetTabDetail(tabId, "url");
        }


        /// <summary>
        /// An empty query object asks for every tab; callers parse the content as a list of tab
        /// ids.
        /// </summary>
        private PipeResponse GetTabAll()
        {
            return conn.Send("tabs.query", new JObject() { }, timeout: 5000);
        }

        /// <summary>
        /// 返回指定请求数据
        /// </summary>
        /// <param name="tabId">标签ID</param>
        /// <returns></returns>
        public JToken GetTabDetail(int tabId)
        {
            // Two requests are made. "tabs.get" goes out with the last stored windowId, which
            // starts at -1, and the reply's windowId is saved to the field. That value is then
            // sent with "tabs.getDetail". The second reply is what callers read, including the
            // "windowdetail" object with "focused" and "type".
            var results = conn.Send("tabs.get", new JObject { { "tabId", tabId }, { "windowId", windowId } }, timeout: 5000);
            // A reply without a windowId throws here; this method does not catch it.
            windowId = Convert.ToInt32(results.Result.Content[nameof(windowId)].ToString());
            results = conn.Send("tabs.getDetail", new JObject { { "tabId", tabId }, { "windowId", windowId } }, timeout: 5000);
            return results.Result.Content;
        }

        /// <summary>
        /// 返回指定请求数据
        /// </summary>
        /// <param name="tabId">标签ID</param>
        /// <param name="value">键值名称</param>
        /// <returns></returns>
        public string GetTabDetail(int tabId, string value)
        {
            try
            {
                // Only "tabs.get" is used, so the named key is read from the basic tab record,
                // such as "title", "url" or "status". Any exception is logged and turned into
                // null.
                var results = conn.Send("tabs.get", new JObject { { "tabId", tabId } }, timeout: 5000);
                return results.Result.Content.Value<string>(value);
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// 关闭火狐浏览器
        /// </summary>
        public void CloseAll(int timeout = 1000)
        {
            NLogger.Default.Trace("准备关闭 firefox 浏览器");
            // The extension is first asked to close all tabs; the taskkill below then forces any
            // remaining firefox.exe processes to end.
            conn.Send("tabs.closeAll", new JObject { }, timeout: 5000);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            try
            {
                // Output is redirected and no window is created, so the kill runs silently. The
                // process is started but not waited on; the polling below does the waiting.
                var process = new Process
                {
                    StartInfo = {
                        FileName = "taskkill",
                        Arguments = "/F /IM firefox.exe",
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };
                process.Start();
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }
            // Polls once a second until no process named firefox remains or ten seconds have
            // passed, so the call can block for about ten seconds. A failure to start taskkill is
            // only logged, and the wait still runs.
            while (Process.GetProcessesByName("firefox").Length != 0 && sw.Elapsed.TotalMilliseconds < 10000)
            {
                Thread.Sleep(1000);
            }
            if (sw.Elapsed.TotalMilliseconds > 10000)
            {
                sw.Stop();
                NLogger.Default.Trace("关闭 edge 浏览器超时或异常");
            }
            sw.Stop();
        }

        /// <summary>
        /// 用于检测是不是这个页面 this url is load over?
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="timeout">循环超时时间</param>
        /// <returns></returns>
        public bool IsLoaded(int tabId,int timeout = 1000)
        {
            // Polls the tab's "status" every 100 ms until it reads "complete" or timeout
            // milliseconds have passed. The do-while makes at least one query, so a timeout of 0
            // still checks once. With 1000, at most about ten checks run, fewer if each request is
            // slow.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            do
            {
                var currStatus = GetTabDetail(tabId, "status");
                NLogger.Default.Trace("网页当前状态" + currStatus);
                if (currStatus.Equals("complete"))
                {
                    sw.Stop();
                    return true;
                }
                else
                {
                    Thread.Sleep(100);
                }
            } while (sw.ElapsedMilliseconds < timeout);
            sw.Stop();
            return false;
        }

        /// <summary>
        /// Per-call cache for Acquire. Each tab's detail is fetched at most once per dictionary, so
        /// a tab seen twice costs one pair of requests. With a null dictionary, every call fetches
        /// again.
        /// </summary>
        private JToken GetTabDetail(int tabId, Dictionary<int, JToken> tabDetails)
        {
            if (tabDetails == null)
            {
                return GetTabDetail(tabId);
            }

            if (!tabDetails.ContainsKey(tabId))
            {
                JToken tabDetail = GetTabDetail(tabId);
                tabDetails[tabId] = tabDetail;
            }

            return tabDetails[tabId];
        }
        /// <summary>
        /// Picks a tab by one field. Mode "title" or "url" chooses the value tested with the
        /// compare mode built from pattern. Index picks the n-th match, counting from 1. An empty
        /// mode skips matching and returns one of the active tabs.
        /// </summary>
        public FireFoxTab Acquire(string value, string mode, string pattern = "equal", int index = 1)
        {
            FireFoxTab popupTab = null;
            FireFoxTab OtherTab = null;

            var tabDetails = new Dictionary<int, JToken>();

            if (!string.IsNullOrEmpty(mode))
            {
                //新增方法：先只查询目前已经打开的窗口
                var activetabIds = GetActiveTabsId();
                List<int> activetabLists = JsonHelper.ToObject<List<int>>(activetabIds.ToString());
                //从大到小派需排序
                activetabLists.Sort();
                activetabLists.Reverse();
                foreach (var tabid in activetabLists)
                {
                    var id = Convert.ToInt32(tabid);
                    var tabDetail = GetTabDetail(id, tabDetails);
                    var title = tabDetail.Value<string>("title");
                    var url = tabDetail.Value<string>("url");
                    ICompareMode<string> titlepattern = CormpareFactory.GenerateStringMode(pattern);
                    if (tabDetail != null)
                    {
                        // The field the mode names must match; the first index - 1 matching tabs
                        // are passed over.
                        if (((mode == "title" && titlepattern.Compare(title, value)) || (mode == "url" && titlepattern.Compare(url, value))) && --index <= 0)
                        {
                            // Once index reaches 0, every later match is also taken. A match in a
                            // focused window replaces popupTab on each hit, so the last focused
                            // one visited, which has the lowest id, wins. Otherwise the first
                            // unfocused one, which has the highest id, stays in OtherTab. Example:
                            // with index 2 and matches on ids 9 and 5, id 9 lowers index to 1 and
                            // is passed over, and id 5 lowers it to 0 and is taken.
                            if (tabDetail["windowdetail"]["focused"].ToString().ToLower() == "true")
                            {
                                popupTab = new FireFoxTab(id, conn);
                            }
                            else
                            {
                                if (OtherTab == null)
                                {
                                    OtherTab = new FireFoxTab(Convert.ToInt32(id), conn);
                                }
                            }
                        }
                    }
                }
                // Tabs that are not active are searched only when no active tab was taken. Those
                // already checked are removed first so they are not fetched again.
                if (popupTab != null || OtherTab != null)
                {
                    return popupTab ?? OtherTab;
                }
                // Index keeps its value from the first pass, so active-tab matches that were
                // passed over still count here. Example: index 3 with one matching active tab
                // leaves index at 2, and the second match below is returned.
                var tabIds = GetTabAll().Result.Content;
                List<int> tabLists = JsonHelper.ToObject<List<int>>(tabIds.ToString());
                tabLists.RemoveAll(id => activetabLists.IndexOf(id) >= 0);
                //从大到小派需排序
                tabLists.Sort();
                tabLists.Reverse();
                foreach (var tabid in tabLists)
                {
                    var id = Convert.ToInt32(tabid);
                    var tabDetail = GetTabDetail(id, tabDetails);
                    var title = tabDetail.Value<string>("title");
                    var url = tabDetail.Value<string>("url");
                    ICompareMode<string> compareMode = CormpareFactory.GenerateStringMode(pattern);
                    // In this pass the mode selects a single field, and the first match in
                    // descending id order that the index does not pass over is returned. An unknown
                    // mode matches nothing and falls through to null.
                    if (mode == "title")
                    {
                        if (!compareMode.Compare(title, value) || --index > 0)
                        {
                            continue;
                        }
                        
                            return new FireFoxTab(id, conn);
                        
                    }
                    else if (mode == "url")
                    {
                        if (!compareMode.Compare(url, value) || --index > 0)
                        {
                            continue;
                        }

                        return new FireFoxTab(id, conn);
                    }
                }
            }
            else
            {
                // No filter is applied here. Among the active tabs, the last one visited in a
                // focused window, which has the lowest such id, wins; otherwise the unfocused tab
                // with the highest id is returned. The result is null when the host reports no
                // active tab.
                var tabIds = GetActiveTabsId();
                List<int> tabLists = JsonHelper.ToObject<List<int>>(tabIds.ToString());
                //从大到小派需排序
                tabLists.Sort();
                tabLists.Reverse();

                foreach (var tid in tabLists)
                {
                    var id = Convert.ToInt32(tid);
                    var tabDetail = GetTabDetail(id, tabDetails);
                    if (tabDetail["windowdetail"]["focused"].ToString().ToLower() == "true")
                    {
                        popupTab = new FireFoxTab(id, conn);
                    }
                    else
                    {
                        if (OtherTab == null)
                        {
                            OtherTab = new FireFoxTab(Convert.ToInt32(id), conn);
                        }
                    }
                }
            }
            return popupTab ?? OtherTab;
        }
        /// <summary>
        /// Null arguments become "". A non-empty value gets the "equal" pattern and an empty one
        /// gets "". A failed equal test may still match as a regular expression through
        /// PatternMatcher.RegexMatch.
        /// </summary>
        public FireFoxTab Acquire(string title = null, string url = null)
        {
            title = title ?? "";
            url = url ?? "";
            String titlePattern = string.IsNullOrEmpty(title) ? "" : "equal";
            String urlPattern = string.IsNullOrEmpty(url) ? "" : "equal";
            var supportRegywwwular = true;

            return Acquire(title, titlePattern, url, urlPattern, supportRegywwwular);
        }

        /// <summary>
        /// Title and url must both pass, and a field whose compare mode is null is not tested. A
        /// match in a focused window returns at once; otherwise the first match in a window of type
        /// "popup" beats the first other match. The first round searches the active tabs, and the
        /// second searches all other tabs only if nothing matched.
        /// </summary>
        public FireFoxTab Acquire(string title, string titlePattern, string url, string urlPattern, bool supportRegular = false)
        {
            var tabDetails = new Dictionary<int, JToken>();

            // Null patterns become "" before the factory is asked for a compare mode.
            ICompareMode<string> titlecompare = CormpareFactory.GenerateStringMode(titlePattern ?? "");
            ICompareMode<string> urlcompare = CormpareFactory.GenerateStringMode(urlPattern ?? "");

            //新增方法：先只查询目前已经打开的窗口
            var activetabIds = GetActiveTabsId();
            List<int> tabIds = JsonHelper.ToObject<List<int>>(activetabIds.ToString());
            // The list is only reversed, not sorted, so the order is the reverse of what the host
            // sent.
            tabIds.Reverse();

            //chrome 插件获取到的数据不全，需要进行重试操作
            FireFoxTab popupTab = null;
            FireFoxTab OtherTab = null;
            // At most two rounds run. The second runs only when the first found no match at all,
            // since a focused match has already returned.
            for (int t = 0; t < 2; t++)
            {
                foreach (var tabid in tabIds)
                {
                    // A null detail is skipped; the same cache serves both rounds.
                    var tabDetail = GetTabDetail(tabid, tabDetails);
                    if (tabDetail == null)
                    {
                        continue;
                    }

                    var retTitle = true;

                    if (titlecompare != null)
                    {
                        var titlevalue = tabDetail.Value<string>("title");
                        retTitle = titlecompare.Compare(titlevalue, title);
                        // When the compare mode rejects the value and supportRegular is set, the
                        // title argument is tried as a regular expression against the tab's title.
                        if (!retTitle && supportRegular)
                        {
                            retTitle = PatternMatcher.RegexMatch(titlevalue, title);
                        }
                    }

                    if (retTitle && urlcompare != null)
                    {
                        var urlvalue = tabDetail.Value<string>("url");
                        retTitle = urlcompare.Compare(urlvalue, url);
                        if (!retTitle && supportRegular)
                        {
                            retTitle = PatternMatcher.RegexMatch(urlvalue, url);
                        }
                    }
                    if (retTitle)
                    {
                        // A match in a focused window ends the search even if a popup match was
                        // already kept.
                        if (tabDetail["windowdetail"]["focused"].ToString().ToLower() == "true")
                        {
                            //优先级最高
                            return new FireFoxTab(tabid, conn);
                        }
                        else if (tabDetail["windowdetail"]["type"].ToString() == "popup" && popupTab == null)
                        {
                            popupTab = new FireFoxTab(tabid, conn);
                        }
                        else
                        {
                            if (OtherTab == null)
                            {
                                OtherTab = new FireFoxTab(tabid, conn);
                            }
                        }

                    }
                }

                // After the second round the result is returned even when it is null.
                if (popupTab != null || OtherTab != null || t == 1)
                {
                    return popupTab ?? OtherTab;
                }
                var tabIds1 = GetTabAll().Result.Content;
                List<int> tabLists = JsonHelper.ToObject<List<int>>(tabIds1.ToString());
                // Active ids are dropped so tabs checked in the first round are not tested again.
                tabLists.RemoveAll(id => tabIds.IndexOf(id) >= 0);
                tabIds = tabLists;
            }

            return null;
        }

        /// <summary>
        /// Walks all tabs in the order the host lists them, without sorting. A tab counts only when
        /// it matches and its status reaches "complete" within 1000 ms, so each matching tab still
        /// loading can add up to a second. The index-th counted tab, counting from 1, is returned
        /// and stored in chromeTab. An index below 1, an unknown mode or too few matches gives
        /// null.
        /// </summary>
        public FireFoxTab Acquire(string value, string mode, int index)
        {
            int i = 1;
            var tabIds = GetTabAll().Result.Content;
            if (mode == "title")
            {
                foreach (var tabId in tabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    // The title test uses PatternMatcher.FitsMask with value as the mask.
                    if (PatternMatcher.FitsMask(GetTabDetail(id, mode), value) && IsLoaded(id, 1000))
                    {
                        if (index == i)
                        {
                            return chromeTab = new FireFoxTab(Convert.ToInt32(tabId), conn);
                        }
                        i++;
                    }
                }
            }
            else if (mode == "url")
            {
                foreach (var tabId in tabIds)
                {
                    int id = Convert.ToInt32(tabId);
                    // Both urls go through FireFoxCommon.CheckPrefix with true, and the tab's url
                    // must contain the given one.
                    if (FireFoxCommon.CheckPrefix(GetTabDetail(id, mode), true).Contains(FireFoxCommon.CheckPrefix(value, true)) && IsLoaded(id, 1000))
                    {
                        if (index == i)
                        {
                            return chromeTab = new FireFoxTab(Convert.ToInt32(tabId), conn);
                        }
                        i++;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the provider's CodeId with the one the host reports. The background and content
        /// scripts are sent only when the reply is empty or different, so a host already running
        /// the same code is not set up again.
        /// </summary>
        private void Initial()
        {
            var provider = new FireFoxExtensionProvider();
            var rn = conn.Send("getCodeId", new JObject { { "codeId", provider.CodeId } }, 5000);
            if (string.IsNullOrEmpty(rn?.Result.Content?.ToString()) || (provider.CodeId != rn?.Result.Content?.ToString()))
            {
                conn.Send("init", new JObject { { "code", provider.Backgroud } }, timeout: 5000);
                conn.Send("initContentScript", new JObject { { "code", provider.Content } }, timeout: 5000);
            }
        }

        /// <summary>
        /// Returns the first id from the active-tab query, or 0. If the content cannot be parsed as
        /// an int, 0 comes back at once. On an exception, such as an empty array, the method sleeps
        /// 200 ms before returning 0.
        /// </summary>
        public int ActiveTabID()
        {
            try
            {
                var results = conn.Send("tabs.query", new JObject { { "active", true } }, timeout: 5000);
                int id = 0;
                Int32.TryParse(results.Result.Content[0].ToString(), out id);

                return id;
            }
            catch (Exception)
            { }
            Thread.Sleep(200);
            return 0;
        }

        public void Minimized()
        {
            conn.Send("windows.minimized", new JObject { }, timeout: 5000);
        }

        public void Maximized()
        {
            conn.Send("windows.maximize", new JObject { }, timeout: 5000);
        }

        /// <summary>
        /// Two empty arguments give 0 without contacting the host. A single active tab is returned
        /// without checking title or url. With several, each is fetched through GetTabDetail(int),
        /// which also updates windowId, and the title test runs before the url test. Example: the
        /// title "Inbox - Mozilla Firefox" matches a tab titled "Inbox".
        /// </summary>
        public int GetActiveTabID(string title = null, string url = null)
        {
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(url))
            {
                return 0;
            }
            try
            {
                var results = conn?.Send("tabs.query", new JObject { { "active", true } }, timeout: 5000);
                if (results != null)
                {
                    // The reply is parsed as a JArray only to count it; the single id is cast
                    // straight from the first token.
                    if (JArray.Parse(results.Result.Content.ToString()).Count == 1)
                    {
                        return (int)results.Result.Content.First;
                    }


                    foreach (var tabId in results.Result.Content)
                    {
                        var k = GetTabDetail(Convert.ToInt32(tabId));
                        // Overwrites the instance windowId with the window of the tab just read.
                        windowId = k.Value<int>("windowId");
                        if (!string.IsNullOrEmpty(title))
                        {
                            var t = k.Value<string>("title");
                            // The test checks whether the given title contains the tab's title,
                            // not the other way round. A title of exactly "Mozilla Firefox"
                            // matches the first tab visited. A tab with an empty title is skipped,
                            // as every title holds "".
                            if ((!string.IsNullOrEmpty(t) && title.Contains(t)) || title == "Mozilla Firefox")
                            {
                                return Convert.ToInt32(tabId);
                            }
                        }
                        
                        if (!string.IsNullOrEmpty(url))
                        {
                            // Both urls are passed through FireFoxCommon.CheckPrefix with true,
                            // and then the tab's url must contain the given one.
                            if (FireFoxCommon.CheckPrefix(k.Value<string>("url"), true).Contains(FireFoxCommon.CheckPrefix(url, true)))
                            {
                                return Convert.ToInt32(tabId);
                            }
                        }
                    }
                }
                else
                {
                    NLogger.Default.Trace("未找到激活的Tab页");
                }

                // Reached only when nothing matched or the reply was null, adding a 200 ms pause
                // before 0 is returned; an exception skips the pause.
                Thread.Sleep(200);
            }
            catch (Exception)
            { }
            return 0;
        }

        /// <summary>
        /// 根据point获取元素  主要是用于鼠标移动到元素上时获取元素
        /// </summary>
        /// <param name="point"> 屏幕点</param>
        /// <returns>elementId</returns>
        public string ElementFormPoint(System.Drawing.Point point)
        {
            // Delegates to the shared chromeTab and returns null when there is none. Only a
            // FireFoxException is rewrapped, as a web driver error; other exceptions pass through.
            try
            {
                if (chromeTab != null)
                    return chromeTab.ElementFormPoint(point);
            }
            catch (FireFoxException e)
            {
                throw new FireFoxException(eErrorMessageType.WebDriverError, eComponentType.WebBrowser, e);
            }
            return null;
        }

        /// <summary>
        /// 根据elementId元素获取元素的范围
        /// </summary>
        /// <param name="point">屏幕点</param>
        /// <param name="elementId">获取Rectangle的元素Id</param>
        /// <returns></returns>
        public Rectangle GetElementBounding(System.Drawing.Point point, string elementId)
        {
            // An empty Rectangle is returned when no tab is held.
            if (chromeTab != null)
                return chromeTab.GetElementBounding(point, elementId);
            return new Rectangle();
        }


        public static string FindChromePathInRegistry()
        {
            try
            {
                // Reads the default value of the Firefox App Paths key under HKEY_LOCAL_MACHINE.
                // If the key is missing, OpenSubKey returns null, and the resulting exception is
                // caught, logged and turned into null.
                var result = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe", false).GetValue("").ToString();
                return result;
            }
            catch (Exception e)
            {
                NLogger.Default.Warn("FireFox未安装" + e.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Scans the processes from UiCommon.GetProcessesBySessionId for the host name and returns
        /// the first pid found. The timeout is tested before the first scan, so a value of 0 or
        /// less returns false without scanning.
        /// </summary>
        private static bool WaitNMHAppear(int timeout, out int pid)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The timeout is in milliseconds (FireFoxAction passes 1000; FireFoxNode passes 10
            // right after IsExecution has seen the host, so the first scan finds it). The loop
            // sleeps 100 ms between polls.
            while (sw.Elapsed.TotalMilliseconds < timeout)
            {
                foreach (Process child in UiCommon.GetProcessesBySessionId("CYVARO.RPA.NativeMessagingHostFireFox"))
                {
                    if (child.ProcessName == "CYVARO.RPA.NativeMessagingHostFireFox")
                    {
                        pid = child.Id;
                        sw.Stop();
                        return true;
                    }
                }
                Thread.Sleep(100);
            }
            // The out value must be assigned; callers in this class read pid only after true is
            // returned.
            pid = 1;
            sw.Stop();
            return false;
        }

        /// <summary>
        /// Starts the shared connection and does nothing when none exists. It is called right after
        /// GetConnection and before Initial, which sends the first commands.
        /// </summary>
        public static void Start()
        {
            if (conn != null)
            {
                conn.Start();
                NLogger.Default.Info("FireFox 管道开启");
            }
        }

        /// <summary>
        /// Stops the pipe and clears the field, so the next constructor or ReConnection call builds
        /// a fresh connection.
        /// </summary>
        public static void Stop()
        {
            if (conn != null)
            {
                conn.Stop();
                conn = null;
                NLogger.Default.Info("FireFox 管道关闭");
            }
        }

        private static bool WaitNMHDisappear(int timeout)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds > timeout)
            {
                foreach (Process myProcess in Process.GetProcesses())
                {
                    if (myProcess.ProcessName == "CYVARO.RPA.NativeMessagingHost")
                    {
                        sw.Stop();
                        return false;
                    }
                }
            }
            sw.Stop();
            return true;
        }

        /// <summary>
        /// Sends "ping" with a 5000 timeout; anything Send throws reaches the caller.
        /// </summary>
        private static void ConnectTest()
        {
            conn.Send("ping", new JObject { }, timeout: 5000);
        }

        /// <summary>
        /// Returns true only when the shared tab gives a non-empty id. Any exception, including one
        /// from a null chromeTab, yields false with tbUid left empty.
        /// </summary>
        public bool GetIsTableName(string elementId, out string tbUid)
        {
            tbUid = String.Empty;
            try
            {
                tbUid = chromeTab.GetIsTableName(elementId);
                if (string.IsNullOrEmpty(tbUid))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
