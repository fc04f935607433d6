/*
 * Attaches to a running ZExplorer browser process through a ZExplorerConnection and exposes that
 * process's window and tabs. CreateInstance resolves a process id, where 0 means the first
 * ZExplorer process found, and keeps one instance per id in a shared static dictionary. The
 * constructor connects, then wraps the window's active tab as BrowserTab, which the point-based
 * element lookups use. Tab queries go through the connection's Window by tab id. The Acquire
 * overloads scan the active tab ids and return a new ZExplorerTab for the first match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ErrorHandling;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    public class ZExplorer
    {
        /// <summary>
        /// Shared across all callers and keyed by browser process id; entries are added in
        /// CreateInstance.
        /// </summary>
        public static RPAConcurrentDictionary<int, ZExplorer> _instance = new RPAConcurrentDictionary<int, ZExplorer>();

        public int ProcessId { get; set; } = 0;

        public static string ClassName = "ZExplorer";

        public static ZExplorer CreateInstance(int instanceId)
        {
            try
            {
                // Zero picks the first process named ZExplorer; with none running, indexing the
                // empty array throws and the catch turns that into eElementNotFound.
                if (instanceId == 0)
                {
                    instanceId = Process.GetProcessesByName("ZExplorer")[0].Id;
                }
                // The new ZExplorer argument is evaluated before GetOrAdd runs, so the constructor
                // and its connection attempt run on every call. When the id is already stored, the
                // stored instance is returned and the new one is dropped.
                return _instance.GetOrAdd(instanceId, new ZExplorer(instanceId));
            }
            catch (Exception)
            {
                throw new PluginException(eErrorMessageType.eElementNotFound);
            }
        }

        private ZExplorerTab _BrowserTab;
        public ZExplorerTab BrowserTab { get => _BrowserTab; private set => _BrowserTab = value; }

        private ZExplorerConnection _RemoteBrowser;
        public ZExplorerConnection RemoteBrowser { get => _RemoteBrowser; private set => _RemoteBrowser = value; }

        public ZExplorer(int processId = 0)
        {
            try
            {
                ProcessId = processId;

                // This only checks that the process exists: GetProcessById throws for an unknown
                // id, and the catch below converts that exception.
                Process process = Process.GetProcessById(ProcessId);


                _RemoteBrowser = new ZExplorerConnection(ProcessId);
                // Without a connection there is no window to query, so construction stops here
                // after logging the connection error.
                if (!(_RemoteBrowser.IsConnected))
                {
                    BrowserLog.Write("Using InsertDLL", _RemoteBrowser.ConnectError);
                    NLogger.Default.Info("Using InsertDLL, Error: " + _RemoteBrowser.ConnectError);
                    throw new PluginException(eErrorMessageType.eElementNotFound);
                }
                
                BrowserLog.Write($"ProcessID:{processId},Remote:", _RemoteBrowser);
                // BrowserTab starts as the tab that is active at attach time. Its field is set
                // only here and its setter is private, so it stays that tab for this instance's
                // lifetime.
                int browserTabId = _RemoteBrowser.Window.GetActiveTab();

                _BrowserTab = new ZExplorerTab(browserTabId, _RemoteBrowser);
            }
            catch (Exception ex)
            {
                // The stack trace is logged, then any exception, including the PluginException
                // thrown above, is replaced by eElementNotFound.
                BrowserLog.Write("Error Stack", ex.StackTrace);
                throw new PluginException(eErrorMessageType.eElementNotFound);
            }
        }




        public JToken GetActiveTabsId()
        {
            return _RemoteBrowser.Window.GetActiveTabsId().ToJToken();
        }

        public string Title(int tabId)
        {
            return _RemoteBrowser.Window.GetTitle(tabId);
        }

        public string Url(int tabId)
        {
            return _RemoteBrowser.Window.GetUrl(tabId);
        }

        public JToken GetTabDetail(int tabId)
        {
            return _RemoteBrowser.Window.GetTabDetail(tabId).ToJToken();
        }

        /// <summary>
        /// Reads one named property of the tab detail as a string, such as "documentReadyState" in
        /// IsLoaded; a missing property gives null.
        /// </summary>
        public string GetTabDetail(int tabId, string value)
        {
            return GetTabDetail(tabId).Value<string>(value);
        }
        public void CloseAll()
        {
            _RemoteBrowser.Window.CloseAll();
        }


        /// <summary>
        /// Polls the tab's documentReadyState every 100 ms until it reads "complete". The do-while
        /// checks once even for a timeout of 0, and the default 10000 allows about 100 checks plus
        /// the time each query takes.
        /// </summary>
        public bool IsLoaded(int tabId, int timeout = 10000)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            do
            {
                if (GetTabDetail(tabId, "documentReadyState") == "complete")
                {
                    stopWatch.Stop();
                    return true;
                }
                System.Threading.Thread.Sleep(100);
            } while (stopWatch.ElapsedMilliseconds < timeout);

            stopWatch.Stop();

            return false;
        }


        /// <summary>
        /// Returns a tab whose title (mode "title") or url (mode "url") matches value under the
        /// comparer built from pattern. Any other non-empty mode matches nothing and returns null.
        /// Each tab's detail is fetched in turn, and the first match wins.
        /// </summary>
        public ZExplorerTab Acquire(string value, string mode, string pattern = "equla", int index = 1)
        {
            if (!(string.IsNullOrEmpty(mode)))
            {
                foreach (int id in GetActiveTabsId())
                {

                    int intId = Convert.ToInt32(id);
                    JToken Detail = GetTabDetail(Convert.ToInt32(id));
                    string title = Detail.Value<string>("title");
                    string url = Detail.Value<string>("url");
                    var matchMode = CormpareFactory.GenerateStringMode(pattern);

                    if ((Detail != null) && ((mode == "title" && matchMode.Compare(title, value)) ||
                         (mode == "url" && matchMode.Compare(url, value))))
                    {
                        return new ZExplorerTab(intId, RemoteBrowser);
                    }


                }
                foreach (int id in GetActiveTabsId())
                {

                    int intId = Convert.ToInt32(id);
                    JToken Detail = GetTabDetail(Convert.ToInt32(id));
                    string title = Detail.Value<string>("title");
                    string url = Detail.Value<string>("url");
                    var matchMode = CormpareFactory.GenerateStringMode(pattern);

                    if (mode == "title")
                    {
                        if (matchMode.Compare(title, value))
                        {
                            return new ZExplorerTab(intId, RemoteBrowser);
                        }
                    }
                    else if (mode == "url")
                    {
                        if (matchMode.Compare(url, value))
                        {
                            return new ZExplorerTab(intId, RemoteBrowser);
                        }
                    }
                }
            }
            else
            {
                // With no mode, the first active tab is returned, or null when there are no tabs.
                foreach (int id in GetActiveTabsId())
                {
                    return new ZExplorerTab(Convert.ToInt32(id), RemoteBrowser);
                }
            }

            return null;
        }

        /// <summary>
        /// Title takes precedence. When a title is given, the first tab whose title equals it or
        /// matches it as a regular expression is returned. Only when title is null or empty is url
        /// tried the same way, and with neither the first tab is returned. No tabs or no match
        /// gives null.
        /// </summary>
        public ZExplorerTab Acquire(string title = null, string url = null)
        {
            //will use title first;
            if (!string.IsNullOrEmpty(title))
            {
                foreach (int id in GetActiveTabsId())
                {
                    int intId = Convert.ToInt32(id);
                    JToken Detail = GetTabDetail(Convert.ToInt32(id));
                    string tmp_title = Detail.Value<string>("title");
                    string tmp_url = Detail.Value<string>("url");
                    // An exact title match is tested before the regex test, so title "Home"
                    // selects a tab titled "Home" without the title going through PatternMatcher.
                    if (tmp_title == title)
                    {
                        if (tmp_url == url)
                        {
                            return new ZExplorerTab(intId, RemoteBrowser);
                        }

                        if (PatternMatcher.RegexMatch(tmp_url, url))
                        {
                            return new ZExplorerTab(intId, RemoteBrowser);
                        }

                        // All three returns in this branch yield the same tab, so the url checks
                        // do not change which tab is picked.
                        return new ZExplorerTab(intId, RemoteBrowser);
                    }
                    else if (PatternMatcher.RegexMatch(tmp_title, title))
                    {
                        //regex match
                        if (tmp_url == url)
                        {
                            return new ZExplorerTab(intId, RemoteBrowser);
                        }

                        if (PatternMatcher.RegexMatch(tmp_url, url))
                        {
                            //regex match
                            return new ZExplorerTab(intId, RemoteBrowser);
                        }
                        //not matched
                        return new ZExplorerTab(intId, RemoteBrowser);
                    }
                }
            }
            else
            if (!string.IsNullOrEmpty(url))
            {
                foreach (int id in GetActiveTabsId())
                {
                    int intId = Convert.ToInt32(id);
                    JToken Detail = GetTabDetail(Convert.ToInt32(id));
                    string tmp_url = Detail.Value<string>("url");

                    if (tmp_url == url)
                    {
                        return new ZExplorerTab(intId, RemoteBrowser);
                    }

                    if (PatternMatcher.RegexMatch(tmp_url, url))
                    {
                        //regex match
                        return new ZExplorerTab(intId, RemoteBrowser);
                    }
                }
            }
            else
            {
                foreach (int id in GetActiveTabsId())
                {
                    int intId = Convert.ToInt32(id);
                    JToken Detail = GetTabDetail(Convert.ToInt32(id));
                    return new ZExplorerTab(intId, RemoteBrowser);
                }
            }

            return null;
        }

        public void Maximized()
        {
            _RemoteBrowser.Window.Maximized();
        }

        public void Minimized()
        {
            _RemoteBrowser.Window.Minimized();
        }

        /// <summary>
        /// Delegates to the attach-time BrowserTab and returns null when there is none. A
        /// PluginException from the tab is rethrown as eControlPropertyNotSupported for
        /// ProcessComponent, with the original passed along.
        /// </summary>
        public string ElementFormPoint(System.Drawing.Point point)
        {
            try
            {
                if (BrowserTab != null)
                {
                    return BrowserTab.ElementFromPoint(point);
                }
                return null;
            }
            catch (PluginException ex)
            {
                throw new PluginException(eErrorMessageType.eControlPropertyNotSupported, eComponentType.ProcessComponent, ex);
            }
        }

        public System.Drawing.Rectangle GetElementBounding(System.Drawing.Point point, string elementId)
        {
            if (BrowserTab != null)
            {
                return BrowserTab.GetElementBounding(point, elementId);
            }
            return new System.Drawing.Rectangle();
        }

        /// <summary>
        /// Looks for ZExplorer.exe only in the program's base directory and returns its full path,
        /// throwing eElementNotFound when it is absent.
        /// </summary>
        public static string FindBrowserPath()
        {
            string currentPath = AppDomain.CurrentDomain.BaseDirectory;

            // Null when the program folder has fewer than five parent folders.
            string solutionPath = System.IO.Directory.GetParent(currentPath)?.Parent?.Parent?.Parent?.Parent?.Parent?.FullName;



            string pathToCopy = System.IO.Path.Combine(
                  currentPath,
                  @"ZExplorer.exe");
            if (System.IO.File.Exists(pathToCopy))
            {
                return pathToCopy;
            }
            throw new PluginException(eErrorMessageType.eElementNotFound);
        }
    }
}
