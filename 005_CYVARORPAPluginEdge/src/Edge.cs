/*
 * Drives browser tabs through an extension reached over a pipe connection to a native messaging
 * host process, which must already be running in the current session. The connection is one static
 * field shared by every instance: the constructor or ReConnection finds the host's process id,
 * builds and starts the connection if it is missing or disconnected, injects the extension
 * scripts, pings, and stores the tab it resolves in the static edgeTab. Requests are named
 * commands with JSON arguments and a 5000 ms timeout, answered through Result.Content. The Acquire
 * overloads search active tabs before the others and cache tab details for the length of one call.
 * CloseAll closes the tabs and then kills the browser processes.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace CYVARO.RPA.Plugin.Edge
{
    class Edge
    {
        /// <summary>
        /// Shared by all instances. Stop sets it to null, and construction replaces it when it is
        /// null or disconnected, so a new connection always gets Start and Initial before use.
        /// </summary>
        static IBrowserConnection conn;
        /// <summary>
        /// Target of ElementFormPoint, GetElementBounding and GetIsTableName. It is null when no
        /// tab could be resolved, and the constructor, ReConnection, NewTab and the index-based
        /// Acquire each overwrite it.
        /// </summary>
        public static EdgeTab edgeTab;
        /// <summary>
        /// Starts at -1. GetTabDetail(int) and GetActiveTabID overwrite it with the window of the
        /// last tab they inspect, and ActiveTabID and the first tabs.get request send whatever
        /// value it holds at that moment.
        /// </summary>
        private int windowId = -1;
        /// <summary>
        /// The timeout is compared against elapsed milliseconds in WaitNMHAppear, so the default of
        /// 10 waits about 10 ms for the host process.
        /// </summary>
        public Edge(int timeout = 10)
        {
            int pid = 0;
            //查看是否已经开启本地服务，没开启就自动加载识别
            if (WaitNMHAppear(timeout, out pid))
            {
                // Only a missing or disconnected connection is rebuilt. A live one is reused
                // without running Start or reinjecting scripts.
                if (conn == null)
                {
                    NLogger.Default.Info("initialize Edge NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    // Start runs before Initial so the connection is started before getCodeId is
                    // sent.
                    Start();
                    Initial();//扩展注入
                }
                else
                {
                    if (!conn.IsConnected)
                    {
                        NLogger.Default.Info("Reconnection  Edge NamedPipe");
                        conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                        Start();
                        Initial();//扩展注入
                    }
                }
                try
                {
                    // The ping goes first. Any exception from it or from the tab lookup falls into
                    // the catch below.
                    ConnectTest();
                    var tabid = 0;
                    // Up to 10 attempts 100 ms apart, so roughly one second plus request time.
                    // When EdgeNode.title is set, the tab is matched against it and EdgeNode.url;
                    // otherwise the plain active tab is taken.
                    for (int i = 0; i < 10; i++)
                    {
                        if (!string.IsNullOrEmpty(EdgeNode.title))
                        {
                            tabid = GetActiveTabID(EdgeNode.title, EdgeNode.url);
                        }
                        else
                        {
                            tabid = ActiveTabID();
                        }
                        if (tabid != 0)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                    if (tabid != 0)
                    {
                        edgeTab = new EdgeTab(tabid, conn);
                    }
                    else
                    {
                        edgeTab = null;//代表打开了浏览器，但是激活页不是标签页，而是浏览器
                        NLogger.Default.Trace("Edge Tab is null");
                    }
                }
                catch (System.Exception ex)
                {
                    // A failed ping or lookup is raised to the caller.
                    throw new EdgeException(eErrorMessageType.EdgeNotInstalled, eComponentType.EdgeCore, ex);
                }
            }
            else
            {
                // Without the host process, conn and edgeTab keep whatever values they had before.
                NLogger.Default.Info("Edge NativeMessagingHost Not Run");
                return;
            }
        }

        /// <summary>
        /// Same connection steps as the constructor, but with one tab query, no retry and no
        /// wrapping of exceptions. A tab id of zero or less leaves edgeTab null.
        /// </summary>
        public void ReConnection(int timeout = 10)
        {
            int pid = 0;
            //查看是否已经开启本地服务，没开启就自动加载识别
            if (WaitNMHAppear(timeout, out pid))
            {
                if (conn == null)
                {
                    NLogger.Default.Info("have Reconnection Edge NamedPipe");
                    conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                    Start();
                    this.Initial();//扩展注入
                }
                else
                {
                    if (!conn.IsConnected)
                    {
                        NLogger.Default.Info("again Reconnection  Edge NamedPipe");
                        conn = ServiceConnectionFactory.Instance.GetConnection(pid);
                        Start();
                        this.Initial();//扩展注入
                    }
                }
                ConnectTest();
                var tabid = ActiveTabID();
                if (tabid > 0)
                {
                    edgeTab = new EdgeTab(tabid, conn);
                }
                else
                {
                    edgeTab = null;
                }
            }
            else
            {
                NLogger.Default.Info("Edge NativeMessagingHost Not Run");
            }
        }
        /// <summary>
        /// 新建标签页
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="url">网址</param>
        /// <returns></returns>
        public EdgeTab NewTab(string title = null, string url = null)
        {
            // No tab is created here. The id comes from GetActiveTabID, which returns 0 when both
            // arguments are null or empty, so a call without arguments wraps tab id 0.
            edgeTab = new EdgeTab(GetActiveTabID(title, url), conn);
            return edgeTab;

        }

        public JToken GetActiveTabsId()
        {
            // Uses a fixed windowId of -1 rather than the field. Callers parse the content as a
            // list of integer tab ids.
            return conn.Send("tabs.query", new JObject()
            {
                {"active",true }
                ,{"windowId",-1}
            }, 5000).Result.Content;
        }

        /// <summary>
        /// Null when the request fails, because GetTabDetail(int, string) catches the error and
        /// returns null.
        /// </summary>
        public string Title(int tabId)
        {
            return GetTabDetail(tabId, "title");
        }

        public string Url(int tabId)
        {
            return GetTabDetail(tabId, "url");
        }

        /// <summary>
        /// 获取所有页
        /// </summary>
        /// <returns></returns>
        PipeResponse GetTabAll()
        {
            // An empty argument object requests every tab. Callers read the content as a list of
            // integer tab ids.
            return conn.Send("tabs.query", new JObject(), 5000);
        }


        /// <summary>
        /// 获取标签对象的所有属性【WindowsAPI】_返回json格式对象【JToken 】
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public JToken GetTabDetail(int tabId)
        {
            // Two requests. tabs.get finds the tab's window, and that window id is stored in the
            // field. tabs.getDetail then returns the full details, including the windowdetail
            // object that Acquire reads for focus and window type.
            var result = conn.Send("tabs.get", new JObject()
            {
                {"tabId",tabId}
                , {"windowId", windowId}
            }, 5000);
            windowId = Convert.ToInt32(result.Result.Content["windowId"].ToString());

            result = conn.Send("tabs.getDetail", new JObject()
            {
                {"tabId",tabId}
                , {"windowId", windowId}
            }, 5000);
            return result.Result.Content;
        }
        /// <summary>
        /// 获取某一个属性_如"url", "title"，"windowId"
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetTabDetail(int tabId, string value)
        {
            // A single tabs.get without a window id, reading one named field. Any exception, such
            // as a timeout or missing content, is logged, and null is returned instead.
            try
            {
                return conn.Send("tabs.get", new JObject()
                {
                    {"tabId",tabId}
                }, 5000).Result.Content.Value<string>(value);
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e.Message);
                return null;
            }
        }
        /// <summary>
        /// 关闭所有标签页，强制关闭主进程
        /// </summary>
        /// <param name="timeout">时间</param>
        public void CloseAll(int timeout = 1000)
        {
            NLogger.Default.Trace("准备关闭 edge 浏览器");
            // Tabs are closed through the extension first, then every msedge.exe process is
            // force-killed by taskkill without waiting for it to exit.
            conn.Send("tabs.closeAll", new JObject(), 5000);
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string cmdStr = @"/F /IM msedge.exe";
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "taskkill",
                Arguments = cmdStr,
                UseShellExecute = false,
                RedirectStandardInput = true,  //重定向输入
                RedirectStandardOutput = true, //重定向输出
                RedirectStandardError = true,  //重定向错误输出
                CreateNoWindow = true          //设置不显示示窗口
            };
            try
            {
                Process p = new Process();
                p.StartInfo = startInfo;
                p.Start();
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }
            // Polls the process list once a second until no msedge process remains or 10000 ms
            // have passed. If processes linger, the loop ends after about ten seconds and the
            // trace below is written.
            while (System.Diagnostics.Process.GetProcessesByName("msedge").Length != 0 && sw.Elapsed.TotalMilliseconds < 10000)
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
        /// browser.IsLoaded(2000) ;是否载入页
        /// </summary>
        /// <param name="tabId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool IsLoaded(int tabId, int timeout = 1000)
        {
            // Polls the tab's status field every 100 ms until it equals "complete" or timeout
            // milliseconds pass. Because of the do-while, even a timeout of 0 queries once.
            Stopwatch stw = new Stopwatch();
            stw.Start();
            do
            {
                var status = GetTabDetail(tabId, "status");
                NLogger.Default.Trace("网页当前状态" + status);
                if (status.Equals("complete"))
                {
                    stw.Stop();
                    return true;
                }
                Thread.Sleep(100);
            } while (stw.ElapsedMilliseconds < timeout);
            stw.Stop();
            return false;
        }


        /// <summary>
        /// Per-call cache for tab details. A null dictionary bypasses it. Otherwise the first
        /// lookup of a tab id fetches and stores the details (null included), and later lookups in
        /// the same Acquire call reuse them without another request.
        /// </summary>
        private JToken GetTabDetail(int tabId, Dictionary<int, JToken> tabDetails)
        {
            if (tabDetails == null)
            {
                return this.GetTabDetail(tabId);
            }
            if (!tabDetails.ContainsKey(tabId))
            {
                JToken item = this.GetTabDetail(tabId);
                tabDetails[tabId] = item;
            }
            return tabDetails[tabId];
        }
        /// <summary>
        /// 通过"title" 获取tabId,浏览器对象
        /// </summary>
        /// <param name="mode">"title" or "url"</param>
        /// <param name="value">mode对应的验证类型:title、et.url</param>
        /// <returns>EdgeTab 浏览器对象</returns>
        public EdgeTab Acquire(string value, string mode, string pattern = "equal", int index = 1)
        {
            EdgeTab tag = null;
            EdgeTab taget2 = null;
            //缓存
            Dictionary<int, JToken> tabDetails = new Dictionary<int, JToken>();

            if (!string.IsNullOrEmpty(mode))
            {
                JToken activetab = GetActiveTabsId();
                var activetabIds = JsonHelper.ToObject<List<int>>(activetab.ToString());
                activetabIds.Sort();
                activetabIds.Reverse();
                foreach (int id in activetabIds)
                {
                    var tabId = Convert.ToInt32(id);
                    JToken jToken = GetTabDetail(tabId, tabDetails);

                    var title = jToken.Value<string>("title");
                    var url = jToken.Value<string>("url");
                    // The comparer is chosen from the pattern name, "equal" by default, and
                    // rebuilt for each tab.
                    ICompareMode<string> compareMode = CormpareFactory.GenerateStringMode(pattern);
                    if (jToken != null)
                    {
                        // A tab is kept if the field the mode names (title or address) matches; the
                        // first index - 1 matching tabs are passed over.
                        if ((!(mode == "title" && compareMode.Compare(title, value)) && !(mode == "url" && compareMode.Compare(url, value))) || --index > 0)
                            continue;
                        if (jToken["windowdetail"]["focused"].ToString().ToLower() == "true")
                            tag = new EdgeTab(tabId, conn);
                        else if (taget2 == null)
                            taget2 = new EdgeTab(tabId, conn);

                    }
                }
                // A focused match wins over an unfocused one, and only when neither exists are the
                // inactive tabs searched.
                if (tag != null || taget2 != null)
                    return tag ?? taget2;

                var tabs = JsonHelper.ToObject<List<int>>(GetTabAll().Result.Content.ToString());
                // Only tabs that are not active are searched here, since every active tab was
                // already checked above (a match there only counted towards the index).
                tabs.RemoveAll(id => activetabIds.IndexOf(id) >= 0);
                tabs.Sort();
                tabs.Reverse();
                // The countdown continues from the active pass. For example, index 3 with one
                // active match leaves index at 2, so the second matching inactive tab is returned.
                foreach (int id in tabs)
                {
                    var tabId = Convert.ToInt32(id);
                    JToken jToken = GetTabDetail(tabId, tabDetails);

                    var title = jToken.Value<string>("title");
                    var url = jToken.Value<string>("url");
                    ICompareMode<string> compareMode = CormpareFactory.GenerateStringMode(pattern);
                    if (mode == "title")
                    {
                        if (compareMode.Compare(title, value) && --index <= 0)
                            return new EdgeTab(tabId, conn);
                    }
                    else if (mode == "url")
                    {
                        if (compareMode.Compare(url, value) && --index <= 0)
                            return new EdgeTab(tabId, conn);
                    }
                }
            }
            else
            {
                // With no mode, no filter is applied: the last focused active tab in descending id
                // order is preferred, and otherwise the first unfocused one, which has the highest
                // id.
                JToken activetab = GetActiveTabsId();
                var activetabIds = JsonHelper.ToObject<List<int>>(activetab.ToString());

                activetabIds.Sort();
                activetabIds.Reverse();
                foreach (int id in activetabIds)
                {
                    var tabId = Convert.ToInt32(id);
                    JToken jToken = GetTabDetail(tabId, tabDetails);

                    if (jToken["windowdetail"]["focused"].ToString().ToLower() == "true")
                        tag = new EdgeTab(tabId, conn);

                    else if (taget2 == null)
                        taget2 = new EdgeTab(tabId, conn);

                }

            }
            return tag ?? taget2;
        }
        /// <summary>
        /// A missing criterion gets an empty pattern name, and regex fallback is turned on. The
        /// five-argument overload skips any criterion whose comparer comes back null.
        /// </summary>
        public EdgeTab Acquire(string title = null, string url = null)
        {
            title = title ?? "";
            url = url ?? "";
            var titlePattern = string.IsNullOrEmpty(title) ? "" : "equal";
            var urlPattern = string.IsNullOrEmpty(url) ? "" : "equal";
            bool isSupportRegular = true;
            return Acquire(title, titlePattern, url, urlPattern, isSupportRegular);
        }
        /// <summary>
        /// Runs in two passes. Pass 0 checks the active tabs in reversed query order, and pass 1
        /// checks all remaining tabs. A match in a focused window returns at once. Otherwise a
        /// match in a popup window is preferred over one in a normal window. The detail cache
        /// carries over between the two passes.
        /// </summary>
        public EdgeTab Acquire(string title, string titlePattern, string url, string urlPattern, bool supportRegular = false)
        {
            //缓存
            Dictionary<int, JToken> tabDetails = new Dictionary<int, JToken>();

            ICompareMode<string> titleCompare = CormpareFactory.GenerateStringMode(titlePattern ?? "");
            ICompareMode<string> urlCompare = CormpareFactory.GenerateStringMode(urlPattern ?? "");
            //激活的页面标签获取
            JToken activetab = GetActiveTabsId();
            var tabIds = JsonHelper.ToObject<List<int>>(activetab.ToString());

            tabIds.Reverse();

            EdgeTab tag = null, tag2 = null; //后续的页面标签

            //轮询两次
            for (var i = 0; i < 2; i++)
            {
                foreach (int id in tabIds)
                {
                    var tabId = Convert.ToInt32(id);
                    JToken jToken = GetTabDetail(tabId, tabDetails);

                    if (jToken != null)
                    {
                        var check = true;
                        if (titleCompare != null)
                        {
                            var jTitle = jToken.Value<string>("title");
                            // When the comparer rejects the title and supportRegular is set, the
                            // expected title is tried as a regular expression instead. The address
                            // check below works the same way.
                            check = titleCompare.Compare(jTitle, title);
                            if (!check && supportRegular)
                                check = PatternMatcher.RegexMatch(jTitle, title);
                        }
                        // The address is only checked once the title has passed, so both criteria
                        // must hold.
                        if (check && urlCompare != null)
                        {
                            var jUrl = jToken.Value<string>("url");
                            check = urlCompare.Compare(jUrl, url);
                            if (!check && supportRegular)
                                check = PatternMatcher.RegexMatch(jUrl, url);
                        }
                        if (check)
                        {
                            if (jToken["windowdetail"]["focused"].ToString().ToLower() == "true")
                            {
                                return new EdgeTab(tabId, conn);
                            }
                            else
                            {
                                if (jToken["windowdetail"]["type"].ToString() == "popup" && tag2 == null)
                                    tag2 = new EdgeTab(tabId, conn); //当前为弹窗浏览器标签页
                                else if (tag == null)
                                    tag = new EdgeTab(tabId, conn);//当前为普通浏览器标签页
                            }
                        }
                    }
                }
                // After pass 0 this returns only if a match was found. After pass 1 it returns
                // whatever was found, possibly null.
                if (tag2 != null || tag != null || i == 1)
                    return tag2 ?? tag;

                // The second pass gets every tab minus those already checked as active.
                var tabs = JsonHelper.ToObject<List<int>>(GetTabAll().Result.Content.ToString());
                tabs.RemoveAll(id => tabIds.IndexOf(id) >= 0);
                tabIds = tabs;
            }

            return null;
        }




        /// <summary>
        /// Tabs are visited in the order the query returns them. Titles are matched with FitsMask,
        /// and addresses by containment after CheckPrefix normalises both sides. A match counts
        /// only if the page loads within 1000 ms, so each unloaded match can cost up to a second.
        /// flag counts valid matches from 1, and the index-th one becomes the static edgeTab. An
        /// unknown mode returns null.
        /// </summary>
        public EdgeTab Acquire(string value, string mode, int index)
        {
            int flag = 1;
            JToken jToken = GetTabAll().Result.Content;
            if (mode == "title")
            {
                foreach (int id in jToken)
                {
                    var tabId = Convert.ToInt32(id);
                    if (PatternMatcher.FitsMask(GetTabDetail(tabId, mode), value) && IsLoaded(tabId, 1000))
                    {
                        if (index == flag)
                            return edgeTab = new EdgeTab(Convert.ToInt32(id), conn);
                        flag++;
                    }
                }
            }
            else if (mode == "url")
            {
                foreach (int id in jToken)
                {
                    var tabId = Convert.ToInt32(id);

                    if (EdgeCommon.CheckPrefix(GetTabDetail(tabId, mode), true).Contains(EdgeCommon.CheckPrefix(value, true)) && IsLoaded(tabId, 1000))
                    {
                        if (index == flag)
                            return edgeTab = new EdgeTab(Convert.ToInt32(id), conn);
                        flag++;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 扩展注入
        /// </summary>
        private void Initial()
        {
            // Asks the host for the code id it currently holds. The background and content scripts
            // are sent only when the reply is empty or differs from the provider's id, so a
            // matching id skips reinjection.
            EdgeExtensionProvider provider = new EdgeExtensionProvider();
            PipeResponse pr = conn.Send("getCodeId", new JObject()
            {
                { "codeId",provider.CodeId}
            }, 5000);
            var codeid = pr?.Result.Content?.ToString();
            if (string.IsNullOrEmpty(codeid) || provider.CodeId != pr?.Result.Content?.ToString())
            {
                conn.Send("init", new JObject()
                {
                    {"code", provider.Backgroud }
                }, 5000);
                conn.Send("initContentScript", new JObject()
                {
                    {"code", provider.Content }
                }, 5000);
            }
        }
        public int ActiveTabID()
        {
            try
            {
                // Takes the first id of the active-tab query for the current windowId. TryParse
                // leaves 0 on bad content, and an exception reaches the 200 ms pause and returns
                // 0.
                int.TryParse((conn.Send("tabs.query", new JObject()
                {
                        {"active",true},
                        {"windowId", windowId}
                }, 5000).Result.Content[0]).ToString(), out int active_tabid);
                return active_tabid;
            }
            catch (Exception)
            {
            }
            Thread.Sleep(200);

            return 0;
        }

        public void Maximized()
        {

            // No window is named in the arguments, so which window is affected is left to the
            // other end of the pipe.
            conn.Send("windows.maximize", new JObject(), 5000);

        }

        public void Minimized()
        {

            conn.Send("windows.minimized", new JObject(), 5000);

        }

        /// <summary>
        /// 获取激活的那个Tab标签对象(激活的Tab标签页应是那个tabId)
        /// </summary>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public int GetActiveTabID(string title = null, string url = null)
        {
            // Returns 0 without any request when neither criterion is given. When exactly one tab
            // is active, its id is returned without checking the title or address.
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(url)) return 0;
            try
            {
                var result = conn.Send("tabs.query", new JObject()
                    {
                        {"active",true},
                        {"windowId",-1}// 解决某种特别情况下的bug，上一次获取 tabId 不为 -1，导致本次不正常
                    }, 5000);
                if (result != null)
                {
                    if (JArray.Parse(result.Result.Content.ToString()).Count == 1)
                        return (int)result.Result.Content.First;
                    else
                    {
                        // Each inspected tab overwrites the windowId field with its own window.
                        foreach (int id in result.Result.Content)
                        {
                            var tabId = Convert.ToInt32(id);
                            //获取当前标签对象
                            JToken jToken = GetTabDetail(tabId);
                            windowId = jToken.Value<int>("windowId");
                            // This checks whether the given title contains the tab's title, not
                            // the other way round, so a shorter tab title can still match; a tab
                            // with an empty title is skipped, as every title holds "".
                            if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(jToken.Value<string>("title")) && title.Contains(jToken.Value<string>("title")))
                                return Convert.ToInt32(id);
                            // Address match means the normalised tab address contains the
                            // normalised expected one.
                            if (!string.IsNullOrEmpty(url) && EdgeCommon.CheckPrefix(jToken.Value<string>("url"), true).Contains(EdgeCommon.CheckPrefix(url, true)))
                                return Convert.ToInt32(id);
                        }
                    }
                }
                else
                {
                    NLogger.Default.Trace("未找到激活的Tab页");
                }
                // The pause is reached only when no tab matched. It is followed by returning 0.
                Thread.Sleep(200);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// 获取当前的元素对象
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public string ElementFormPoint(Point point)
        {
            try
            {
                if (edgeTab != null)
                {
                    return edgeTab.ElementFormPoint(point);
                }
                return null;
            }
            catch (EdgeException ex)
            {
                throw new EdgeException(eErrorMessageType.Unknow, eComponentType.EdgeCore, ex);
            }
        }

        /// <summary>
        /// 获取元素的上下左右宽高
        /// </summary>
        /// <param name="point"></param>
        /// <param name="elementId"></param>
        /// <returns></returns>

        public Rectangle GetElementBounding(Point point, string elementId)
        {
            if (edgeTab != null)
            {
                return edgeTab.GetElementBounding(point, elementId);
            }
            return new Rectangle();
        }

        /// <summary>
        /// Checks a fixed path under the local application data folder first, then the default
        /// value of the App Paths registry key for msedge.exe. If the key or its value is absent,
        /// the resulting exception is logged as a warning and null is returned.
        /// </summary>
        public static string FindEdgePathInRegistry()
        {
            try
            {
                var edgePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Edge\Application\Edge.exe");

                if (File.Exists(edgePath))
                {

                    return edgePath;

                }
                else
                {
                    var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\msedge.exe", false); // 64-bit hive on 64-bit machine
                    return regKey.GetValue("").ToString();//获取安装目录
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Warn("Edge未安装" + ex.Message.ToString());
                return null;
            }

        }

        /// <summary>
        /// Scans processes in the current session by name repeatedly, without sleeping, until
        /// timeout milliseconds pass. On failure pid is set to 1, which callers never use because
        /// they check the return value first.
        /// </summary>
        private bool WaitNMHAppear(int timeout, out int pid)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.Elapsed.TotalMilliseconds < timeout)
            {
                foreach (var item in UiCommon.GetProcessesBySessionId("CYVARO.RPA.NativeMessagingHostEdge"))
                {
                    if (item.ProcessName == "CYVARO.RPA.NativeMessagingHostEdge")
                    {
                        pid = item.Id;
                        sw.Stop();
                        return true;
                    }
                }
            }
            pid = 1;
            sw.Stop();
            return false;
        }
        /// <summary>
        /// 启动管道开启服务
        /// </summary>
        public static void Start()
        {
            if (conn != null)
            {
                conn.Start();
                NLogger.Default.Info("Edge 管道开启");

            }
        }


        /// <summary>
        /// 断开管道-取消服务
        /// </summary>
        public static void Stop()
        {
            if (conn != null)
            {
                conn.Stop();
                conn = null;
                NLogger.Default.Info("Edge 管道关闭");
            }

        }

        private static bool WaitNMHDisappear(int timeout)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            while (timer.ElapsedMilliseconds > timeout)
            {
                foreach (var item in Process.GetProcesses())
                {
                    if (item.ProcessName == "CYVARO.RPA.NativeMessagingHostEdge")
                    {
                        timer.Stop();
                        return false;
                    }
                }
            }
            timer.Stop();
            return true;
        }

        /// <summary>
        /// Sends an empty ping and does not inspect the reply. Only an exception from Send counts
        /// as failure to the callers.
        /// </summary>
        private static void ConnectTest()
        {
            conn.Send("ping", new JObject(), 5000);
        }


        /// <summary>
        /// Any exception, including one from edgeTab being null, yields false with tbUid left
        /// empty. Otherwise the result is true only for a non-empty id.
        /// </summary>
        public bool GetIsTableName(string elementId, out string tbUid)
        {
            tbUid = string.Empty;
            try
            {
                tbUid = edgeTab.GetIsTableName(elementId);
                return !string.IsNullOrEmpty(tbUid);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

    }
}
