using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CYVARO.RPA.Plugin.Chrome;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.WinAutomation.CommonUtility;
using DesktopAutomation;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace ClientShutdown
{
    /// <summary>
    /// Chrome with the product's extension, as 009 reaches it, written as 005's Edge is (the
    /// members ChromeAction, UiElementNode and GuiOperator call): it finds the extension's native-
    /// messaging host by its process, connects to it by pid (ServiceConnectionFactory), pushes the
    /// extension scripts once per connection and picks tabs by the tabs.* commands. The connection
    /// and the active tab are shared by every instance, as Edge's are.
    /// </summary>
    internal class BrowserHost
    {
        private static IBrowserConnection conn;
        private int windowId = -1;

        public static BrowserTab ActiveTab { get; private set; }

        /// <summary>Connects when the host runs (looked for up to timeout ms) and takes its active tab:
        /// the one under the picked window's title when UiElementNode names one.</summary>
        public BrowserHost(int timeout)
        {
            if (!Connect(timeout))
                return;
            int tabId = 0;
            for (int i = 0; i < 10 && tabId == 0; i++)
            {
                tabId = !string.IsNullOrEmpty(UiElementNode.LastWindowTitle)
                    ? GetActiveTabID(UiElementNode.LastWindowTitle, UiElementNode.PendingTitle) : ActiveTabID();
                if (tabId == 0)
                    Thread.Sleep(100);
            }
            ActiveTab = tabId != 0 ? new BrowserTab(tabId, conn) : null;
        }

        /// <summary>Connects again when the connection dropped and takes the active tab (one try).</summary>
        public void WaitLoad(int timeout)
        {
            if (!Connect(timeout))
                return;
            int tabId = ActiveTabID();
            ActiveTab = tabId > 0 ? new BrowserTab(tabId, conn) : null;
        }

        private bool Connect(int timeout)
        {
            var sw = Stopwatch.StartNew();
            Process host = null;
            while (host == null && sw.ElapsedMilliseconds < timeout)
                host = UiCommon.GetProcessesBySessionId(Service.HostName).FirstOrDefault();
            if (host == null)
            {
                NLogger.Default.Info("Chrome NativeMessagingHost Not Run");
                return false;
            }
            if (conn == null || !conn.IsConnected)
            {
                NLogger.Default.Info("initialize Chrome NamedPipe");
                conn = ServiceConnectionFactory.Instance.GetConnection(host.Id);
                conn.Start();
                // The extension scripts go again only when the host has none or other ones.
                var provider = new CYVARO.RPA.Plugin.Edge.EdgeExtensionProvider();
                string codeId = conn.Send("getCodeId", new JObject { { "codeId", provider.CodeId } }, 5000)?.Result.Content?.ToString();
                if (codeId != provider.CodeId)
                {
                    conn.Send("init", new JObject { { "code", provider.Backgroud } }, 5000);
                    conn.Send("initContentScript", new JObject { { "code", provider.Content } }, 5000);
                }
            }
            conn.Send("ping", new JObject(), 5000);
            return true;
        }

        /// <summary>Stops the connection; the next host connects and pushes the scripts again.</summary>
        public static void CloseInstance()
        {
            if (conn != null)
            {
                conn.Stop();
                conn = null;
                NLogger.Default.Info("Chrome 管道关闭");
            }
        }

        public static void SetTabId(int tabId)
        {
            ActiveTab = new BrowserTab(tabId, conn);
        }

        /// <summary>The chrome.exe under the user's local application data, else the one App Paths names.</summary>
        public static string Instance_File_Path()
        {
            try
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\Application\chrome.exe");
                if (File.Exists(path))
                    return path;
                return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", false).GetValue("").ToString();
            }
            catch (Exception ex)
            {
                NLogger.Default.Warn("Chrome未安装" + ex.Message);
                return null;
            }
        }

        /// <summary>Every tab's id.</summary>
        public JToken GetCount()
        {
            return conn.Send("tabs.query", new JObject(), 5000).Result.Content;
        }

        private List<int> ActiveTabIds()
        {
            var ids = conn.Send("tabs.query", new JObject { { "active", true }, { "windowId", -1 } }, 5000).Result.Content.ToObject<List<int>>();
            ids.Sort();
            ids.Reverse();
            return ids;
        }

        /// <summary>
        /// A tab by title or url under the pattern (CormpareFactory's mode name): among the active tabs
        /// one whose mode value matches, the focused window's first; else the first other tab whose
        /// mode value matches. The first index - 1 matching tabs are passed over. An empty mode takes
        /// the focused window's active tab.
        /// </summary>
        public BrowserTab GetChrome(string value, string mode, string pattern = "equal", int index = 1)
        {
            var compare = CormpareFactory.GenerateStringMode(pattern);
            var active = ActiveTabIds();
            BrowserTab focused = null, other = null;
            foreach (int id in active)
            {
                JToken tab = GetWindowId(id);
                if (!string.IsNullOrEmpty(mode) && ((!(mode == "title" && compare.Compare((string)tab["title"], value)) && !(mode == "url" && compare.Compare((string)tab["url"], value))) || --index > 0))
                    continue;
                if (tab["windowdetail"]["focused"].ToString().ToLower() == "true")
                    focused = new BrowserTab(id, conn);
                else if (other == null)
                    other = new BrowserTab(id, conn);
            }
            if (focused != null || other != null || string.IsNullOrEmpty(mode))
                return focused ?? other;
            var rest = GetCount().ToObject<List<int>>().Except(active).OrderByDescending(id => id);
            return rest.Where(id => compare.Compare(GetTabDetail(id, mode), value) && --index <= 0).Select(id => new BrowserTab(id, conn)).FirstOrDefault();
        }

        /// <summary>A tab by title and url; an empty one is no condition, and a value that does not match
        /// exactly may match as a regular expression.</summary>
        public BrowserTab Acquire(string title = null, string url = null)
        {
            return Acquire(title ?? "", string.IsNullOrEmpty(title) ? "" : "equal", url ?? "", string.IsNullOrEmpty(url) ? "" : "equal", true);
        }

        /// <summary>A tab whose title and url match under their patterns: the active tabs first, then
        /// the others; a focused window's tab wins, then a popup's, then any.</summary>
        public BrowserTab Acquire(string title, string titlePattern, string url, string urlPattern, bool supportRegular = false)
        {
            var titleCompare = CormpareFactory.GenerateStringMode(titlePattern ?? "");
            var urlCompare = CormpareFactory.GenerateStringMode(urlPattern ?? "");
            bool Matches(ICompareMode<string> compare, string actual, string wanted) =>
                compare == null || compare.Compare(actual, wanted) || supportRegular && CYVARO.RPA.PatternMatcher.RegexMatch(actual, wanted);
            var ids = ActiveTabIds();
            for (int i = 0; i < 2; i++)
            {
                BrowserTab normal = null, popup = null;
                foreach (int id in ids)
                {
                    JToken tab = GetWindowId(id);
                    if (!Matches(titleCompare, (string)tab["title"], title) || !Matches(urlCompare, (string)tab["url"], url))
                        continue;
                    if (tab["windowdetail"]["focused"].ToString().ToLower() == "true")
                        return new BrowserTab(id, conn);
                    if (tab["windowdetail"]["type"].ToString() == "popup")
                        popup = popup ?? new BrowserTab(id, conn);
                    else
                        normal = normal ?? new BrowserTab(id, conn);
                }
                if (popup != null || normal != null)
                    return popup ?? normal;
                ids = GetCount().ToObject<List<int>>().Except(ids).ToList();
            }
            return null;
        }

        /// <summary>The tab's detail (tabs.getDetail in its window), as the driver answers it.</summary>
        public JToken GetWindowId(int tabId)
        {
            windowId = (int)conn.Send("tabs.get", new JObject { { "tabId", tabId }, { "windowId", windowId } }, 5000).Result.Content["windowId"];
            return conn.Send("tabs.getDetail", new JObject { { "tabId", tabId }, { "windowId", windowId } }, 5000).Result.Content;
        }

        /// <summary>One field of the tab (tabs.get); null when the tab does not answer.</summary>
        private string GetTabDetail(int tabId, string name)
        {
            try
            {
                return conn.Send("tabs.get", new JObject { { "tabId", tabId } }, 5000).Result.Content.Value<string>(name);
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e.Message);
                return null;
            }
        }

        public string GetTitle(int tabId) => GetTabDetail(tabId, "title");

        public string GetUrl(int tabId) => GetTabDetail(tabId, "url");

        /// <summary>Polls every 100 ms until the tab's status is "complete".</summary>
        public bool WaitTabCreated(int tabId, int timeout)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                if (GetTabDetail(tabId, "status") == "complete")
                    return true;
                Thread.Sleep(100);
            } while (sw.ElapsedMilliseconds < timeout);
            return false;
        }

        /// <summary>The active tab of the last window looked at; 0 when there is none.</summary>
        public int ActiveTabID()
        {
            try
            {
                int.TryParse(conn.Send("tabs.query", new JObject { { "active", true }, { "windowId", windowId } }, 5000).Result.Content[0].ToString(), out int tabId);
                return tabId;
            }
            catch (Exception)
            {
            }
            Thread.Sleep(200);
            return 0;
        }

        /// <summary>The active tab whose title the window title holds, or whose url holds url; the only
        /// active tab when there is one.</summary>
        private int GetActiveTabID(string title, string url)
        {
            try
            {
                var ids = conn.Send("tabs.query", new JObject { { "active", true }, { "windowId", -1 } }, 5000).Result.Content.ToObject<List<int>>();
                if (ids.Count == 1)
                    return ids[0];
                foreach (int id in ids)
                {
                    JToken tab = GetWindowId(id);
                    if (title.Contains((string)tab["title"]) || !string.IsNullOrEmpty(url) && ((string)tab["url"]).Contains(url))
                        return id;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>Closes every tab, then ends chrome.exe and waits up to 10 s for it to go.</summary>
        public void WaitChromeExit(int timeout)
        {
            conn.Send("tabs.closeAll", new JObject(), 5000);
            try
            {
                Process.Start(new ProcessStartInfo("taskkill", "/F /IM chrome.exe") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }
            var sw = Stopwatch.StartNew();
            while (Process.GetProcessesByName("chrome").Length != 0 && sw.ElapsedMilliseconds < 10000)
                Thread.Sleep(1000);
        }

        public void MaximizeWebBrowser()
        {
            conn.Send("windows.maximize", new JObject(), 5000);
        }

        public void MinimizeWebBrowser()
        {
            conn.Send("windows.minimized", new JObject(), 5000);
        }

        /// <summary>The element under the screen point in the active tab.</summary>
        public string ElementFormPoint(Point point)
        {
            return ActiveTab?.ElementFormPoint(point);
        }

        public Rectangle GetElementBounding(Point point, string elementId)
        {
            return ActiveTab != null ? ActiveTab.GetElementBounding(point, elementId) : new Rectangle();
        }

        /// <summary>Whether the element is in a table, and that table's id.</summary>
        public bool GetIsTableName(string elementId, out string tableId)
        {
            tableId = string.Empty;
            try
            {
                tableId = ActiveTab.GetIsTableName(elementId);
                return !string.IsNullOrEmpty(tableId);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
