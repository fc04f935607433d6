/*
 * Tests ZExplorer.exe and the ZExplorer plugin. ZExplorerProcess launches the browser under
 * xvfb-run through a shell that prints its own pid and then execs the browser, so that pid names
 * the IPC channel of the IBrowser remoting proxy; its constructor blocks until Ping answers. Page
 * writes throwaway HTML files into one temporary folder, which the static constructor clears once
 * per test process. ZExplorerTests share one browser opened on a first page and open and close
 * their own tabs in it. ZExplorerPluginTests drive the plugin through RunPlugin.exe child
 * processes and find the browsers those start by scanning /proc command lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// ZExplorer.exe (026), started as the README starts it (xvfb-run -a ./ZExplorer ZExplorer.exe [url], in
    /// its Mono launcher), and driven through its IBrowser remoting object from this process, as the plugin connects.
    /// </summary>
    public class ZExplorerProcess : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// The xvfb-run wrapper process; the browser itself is the process with id Pid.
        /// </summary>
        private readonly Process _xvfb;

        public int Pid { get; }
        public IBrowser Browser { get; }

        /// <summary>
        /// A given url reaches sh -c as $0, which the script passes to ZExplorer.exe as its first
        /// argument.
        /// </summary>
        public ZExplorerProcess(string url = null)
        {
            // The shell prints its pid, then becomes the browser process: the IPC port is that pid.
            var info = new ProcessStartInfo("xvfb-run", "-a sh -c 'echo $$; exec ./ZExplorer ZExplorer.exe \"$0\" \"$@\"' " + (url ?? ""))
            {
                WorkingDirectory = Path.Combine(Root, "026_CYVARO/bin/Debug/net48"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Makes Mono ignore differences in case and path separators in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _xvfb = Process.Start(info);
            // stderr is drained and thrown away, so the child cannot block on a full pipe.
            _xvfb.ErrorDataReceived += (s, e) => { };
            _xvfb.BeginErrorReadLine();
            // The first stdout line is the pid the shell echoed; exec keeps that pid for the
            // browser.
            Pid = int.Parse(_xvfb.StandardOutput.ReadLine());
            // GetObject only builds a proxy; nothing connects until the first call, which is why
            // Ping is polled below.
            Browser = (IBrowser)Activator.GetObject(typeof(IBrowser), "ipc://" + Pid + "/browser");
            // Ping throws until the channel is open, and any exception counts as not ready, for up
            // to 30 s.
            Until(() => { try { return Browser.Ping().EndsWith("-Browser"); } catch { return false; } }, 30000);
        }

        /// <summary>
        /// Checks the condition at least once and then every 100 ms. It throws TimeoutException
        /// once more than timeout ms have passed, so a test waits at most about timeout plus 100
        /// ms.
        /// </summary>
        public static void Until(Func<bool> condition, int timeout = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeout) throw new TimeoutException();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// GetAllTab answers a JSON envelope whose result.content is itself a JSON string of tabs,
        /// hence the two parses.
        /// </summary>
        public JArray AllTabs() => JArray.Parse(JObject.Parse(Browser.GetAllTab())["result"].Value<string>("content"));

        /// <summary>
        /// First throws InvalidOperationException when no tab has that id.
        /// </summary>
        public JObject Tab(int id) => (JObject)AllTabs().First(t => t.Value<int>("id") == id);

        public void Dispose()
        {
            // ArgumentException means the browser already exited. xvfb-run then gets 10 s to end
            // by itself before it is killed.
            try { Process.GetProcessById(Pid).Kill(); } catch (ArgumentException) { }
            if (!_xvfb.WaitForExit(10000)) _xvfb.Kill();
        }

        // The pages of a run, in one folder that the next run empties first.
        private static readonly string Pages = Path.Combine(Path.GetTempPath(), "zexplorer-tests");

        static ZExplorerProcess()
        {
            // Runs once per test process, before Pages is first used: files from the previous run
            // are removed, and this run's files stay until the next one.
            if (Directory.Exists(Pages)) Directory.Delete(Pages, true);
            Directory.CreateDirectory(Pages);
        }

        public static string Page(string title)
        {
            // A GUID file name keeps every page distinct; the title is inserted into the HTML as
            // given.
            var file = Path.Combine(Pages, Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(file, "<html><head><title>" + title + "</title></head><body></body></html>");
            // The file URI is what tests compare tab urls against.
            return new Uri(file).AbsoluteUri;
        }
    }

    public class ZExplorerTests : IClassFixture<ZExplorerTests.Browser>
    {
        public class Browser : ZExplorerProcess
        {
            /// <summary>
            /// Static, so the page exists before the base constructor starts the browser on it.
            /// </summary>
            public static readonly string FirstUrl = Page("first page");

            public Browser() : base(FirstUrl) { }
        }

        private readonly Browser _zx;

        public ZExplorerTests(Browser zx)
        {
            _zx = zx;
        }

        /// <summary>
        /// The {"tabId": n} body that Active, Close, GoBack, GoForward, Reload and Stop take.
        /// </summary>
        private static string Json(int tabId) => new JObject { { "tabId", tabId } }.ToString();

        [Fact]
        public void Start_WithUrl_OpensOneTabOnThatPage()
        {
            // AllTabs()[0] is taken to be the tab opened on FirstUrl at start.
            var first = _zx.AllTabs()[0];
            int id = first.Value<int>("id");
            // The url is read only once the document is complete.
            ZExplorerProcess.Until(() => _zx.Tab(id).Value<string>("documentReadyState") == "complete");
            Assert.Equal(Browser.FirstUrl, _zx.Tab(id).Value<string>("url"));
            Assert.Equal("first page", _zx.Browser.GetTitle(id));
        }

        [Fact]
        public void Start_WithoutUrl_OpensTheStartPage()
        {
            // Its own process, started with no url.
            using (var zx = new ZExplorerProcess())
            {
                var tabs = zx.AllTabs();
                Assert.Single(tabs);
                Assert.Equal("elletor://rpa/", tabs[0].Value<string>("url"));
                int id = tabs[0].Value<int>("id");
                ZExplorerProcess.Until(() => zx.Tab(id).Value<string>("documentReadyState") == "complete");
                Assert.Equal("章鱼浏览器", zx.Browser.GetTitle(id));
            }
        }

        [Fact]
        public void Tabs_OpenListActivateClose()
        {
            string url = ZExplorerProcess.Page("second page");
            // NewTab returns the new tab's id, and the next assertion expects that tab to be
            // active.
            int id = _zx.Browser.NewTab("new", url);

            Assert.Equal(id, _zx.Browser.GetActiveTab());
            ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "second page");
            Assert.Equal(url, _zx.Tab(id).Value<string>("url"));
            // One given field is enough to find the tab, by url or by title.
            Assert.Equal(id, _zx.Browser.GetActiveTabByTitleOrUrl(null, url));
            Assert.Equal(id, _zx.Browser.GetActiveTabByTitleOrUrl("second page", null));
            // With both given, the wrong title yields 0 even though the url matches.
            Assert.Equal(0, _zx.Browser.GetActiveTabByTitleOrUrl("no such title", url));

            int first = _zx.AllTabs()[0].Value<int>("id");
            // Active's reply carries "True" when the switch happened.
            Assert.Contains("\"True\"", _zx.Browser.Active(Json(first)));
            Assert.Equal(first, _zx.Browser.GetActiveTab());

            _zx.Browser.Close(Json(id));
            // After Close the id is gone from the tab list, and GetTitle for it gives null.
            Assert.DoesNotContain(id, JArray.Parse(_zx.Browser.GetActiveTabsId()).Values<int>());
            Assert.Null(_zx.Browser.GetTitle(id));
        }

        [Fact]
        public void Navigation_NavigateBackForwardReloadStop()
        {
            string one = ZExplorerProcess.Page("one"), two = ZExplorerProcess.Page("two");
            int id = _zx.Browser.NewTab("nav", one);
            ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "one");

            // Navigate takes one JSON body with tabId and url.
            _zx.Browser.Navigate(new JObject { { "tabId", id }, { "url", two } }.ToString());
            // Both title and url are waited on, so GoBack starts from a finished navigation.
            ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "two" && _zx.Browser.GetUrl(id) == two);

            _zx.Browser.GoBack(Json(id));
            ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "one" && _zx.Browser.GetUrl(id) == one);

            _zx.Browser.GoForward(Json(id));
            ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "two");

            // Rewriting the file means only a real reload can show the new title.
            File.WriteAllText(new Uri(two).LocalPath, "<html><head><title>two again</title></head></html>");
            _zx.Browser.Reload(Json(id));
            ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "two again");

            // Stop answers a JSON reply whose code is 200.
            Assert.Equal(200, JObject.Parse(_zx.Browser.Stop(Json(id))).Value<int>("code"));
            // Waits for the document to be complete before the tab is closed.
            ZExplorerProcess.Until(() => _zx.Tab(id).Value<string>("documentReadyState") == "complete");
            _zx.Browser.Close(Json(id));
        }

        /// <summary>The plugin's tab search (ZExplorerNode's, by a selector's url or title) on this browser.</summary>
        [Fact]
        public void PluginAcquire_MatchesOnlyTheFieldTheModeNames()
        {
            string url = ZExplorerProcess.Page("other page");
            int id = _zx.Browser.NewTab("other", url);
            try
            {
                ZExplorerProcess.Until(() => _zx.Browser.GetTitle(id) == "other page");
                // Loads the built plugin assembly by reflection; GetType throws if the type is not
                // found.
                var type = Assembly.LoadFrom(Path.Combine(ZExplorerProcess.Root, "out/packages/ZExplorer/CYVARO.RPA.Plugin.ZExplorer.dll"))
                    .GetType("CYVARO.RPA.Plugin.ZExplorer.ZExplorer", true);
                // The plugin object is built with this browser's pid.
                object browser = Activator.CreateInstance(type, _zx.Pid);
                // Uses the four-argument Acquire overload, with pattern "equal" and index 1.
                Func<string, string, object> acquire = (value, mode) => type.GetMethod("Acquire", new[] { typeof(string), typeof(string), typeof(string), typeof(int) })
                    .Invoke(browser, new object[] { value, mode, "equal", 1 });

                // Matching by url gives an object whose TabId is the new tab's id.
                var tab = acquire(url, "url");
                Assert.Equal(id, (int)tab.GetType().GetProperty("TabId").GetValue(tab));
                // A title given in url mode finds nothing, and a url given in title mode finds
                // nothing either.
                Assert.Null(acquire("other page", "url"));
                Assert.Null(acquire(url, "title"));
            }
            finally
            {
                // Closes the tab even when an assertion fails, so the shared browser keeps only
                // its first tab.
                _zx.Browser.Close(Json(id));
            }
        }

        // Under Xvfb no window manager acts on the window state: the calls reach the form's WindowState.
        [Fact]
        public void Window_MaximizeAndMinimize()
        {
            // Under Xvfb there is no window manager, so both calls only change the form's state,
            // and the document must still report a width above 0.
            _zx.Browser.Maximized();
            _zx.Browser.Minimized();
            Assert.True(JObject.Parse(_zx.Browser.GetDocumentPoint()).Value<int>("width") > 0);
        }

        [Fact]
        public void UnknownTabId_GivesTheCodesError()
        {
            // An unknown tab id gives a null title, while Navigate and Close throw.
            Assert.Null(_zx.Browser.GetTitle(9999));
            Assert.ThrowsAny<Exception>(() => _zx.Browser.Navigate(new JObject { { "tabId", 9999 }, { "url", "about:blank" } }.ToString()));
            Assert.ThrowsAny<Exception>(() => _zx.Browser.Close(Json(9999)));
        }
    }
}

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The ZExplorer plugin (019), package out/packages/ZExplorer, driven by RunPlugin through the plugin
    /// process as the core server drives it. The plugin starts ZExplorer.exe from its program folder, which
    /// is RunPlugin's folder (where the plugin process runs).
    /// </summary>
    public class ZExplorerPluginTests : IClassFixture<XServer>
    {
        private static readonly string Packages = Path.Combine(ZExplorerProcess.Root, "out/packages");

        /// <summary>The lines RunPlugin prints for the requests (one a line on its standard input).</summary>
        private static string[] RunPlugin(params string[] requests) => RunPluginIn(Path.Combine(ZExplorerProcess.Root, "examples/RunPlugin/bin/Debug/net48"), requests);

        /// <summary>The same, with RunPlugin (and the plugin process) run from the program folder given.</summary>
        private static string[] RunPluginIn(string program, params string[] requests)
        {
            // The browser the plugin starts keeps the inherited output open, so output goes to
            // this temporary file instead.
            string output = Path.GetTempFileName();
            // The browser the plugin starts keeps the inherited output open, so the output goes to a file.
            var info = new ProcessStartInfo("sh", $"-c 'exec mono \"$0\" process \"$1\" > \"$2\"' \"{Path.Combine(program, "RunPlugin.exe")}\" \"{Packages}\" \"{output}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, WorkingDirectory = Path.GetTempPath()
            };
            try
            {
                using (var run = Process.Start(info))
                {
                    // One request per line; closing stdin ends RunPlugin's session.
                    foreach (var request in requests) run.StandardInput.WriteLine(request);
                    run.StandardInput.Close();
                    // Fails the test if RunPlugin has not exited within 120 s; the file is read
                    // only after the wait.
                    Assert.True(run.WaitForExit(120000));
                }
                // Lines are trimmed, so the indented fields of pretty-printed JSON compare
                // exactly.
                return File.ReadAllLines(output).Select(l => l.Trim()).ToArray();
            }
            finally
            {
                // The output file is deleted even when the run fails.
                File.Delete(output);
            }
        }

        /// <summary>Each expected text is in a line after the line of the one before (exact when whole).</summary>
        private static void InOrder(string[] lines, params string[] expected)
        {
            // at starts at -1. FindIndex returns -1 when nothing matches, and -1 is never greater
            // than at, so a missing text fails.
            int at = -1;
            foreach (var e in expected)
            {
                // A leading "~" means the line must contain the rest of the text; otherwise the
                // whole line must be equal.
                int next = Array.FindIndex(lines, at + 1, l => e.StartsWith("~") ? l.Contains(e.Substring(1)) : l == e);
                Assert.True(next > at, "not found after line " + at + ": " + e + "\n" + string.Join("\n", lines));
                // The next search starts after this match, so two equal expected texts need two
                // separate lines.
                at = next;
            }
        }

        [Fact]
        public void Session_CreateAcquireNavigateReadWaitIsLoadedClose()
        {
            string first = ZExplorerProcess.Page("first page"), second = ZExplorerProcess.Page("second page");
            try
            {
                var lines = RunPlugin(
                    "ZExplorer Create {\"url\":\"" + first + "\"}",
                    "ZExplorer Acquire {\"value\":\"first page\",\"mode\":\"title\"}",
                    "ZExplorer Navigate {\"url\":\"" + second + "\"}",
                    "ZExplorer Wait {\"timeout\":10000}",
                    "ZExplorer GetTitle",
                    "ZExplorer GetUrl",
                    "ZExplorer GetTabDetail {\"value\":\"documentReadyState\"}",
                    "ZExplorer IsLoaded",
                    // A tab that is not found leaves the driver without a tab until the next Acquire finds one.
                    "ZExplorer Acquire {\"value\":\"no such page\",\"mode\":\"title\"}",
                    "ZExplorer GetUrl",
                    "ZExplorer Acquire {\"value\":\"" + second + "\",\"mode\":\"url\"}",
                    "ZExplorer GetDocument",
                    "ZExplorer Close");
                // Expected in order: Create's url field, Acquire's title field, a true, GetTitle,
                // GetUrl, the ready state and IsLoaded. Then come the two error messages, the url
                // field of the second Acquire and the title inside GetDocument.
                InOrder(lines, "\"url\": \"" + first + "\",", "\"title\": \"first page\",", "true", "second page", second,
                    "complete", "true", "~AcquireErrorMessage", "~GetUrlErrorMessage", "\"url\": \"" + second + "\",",
                    "~<title>second page</title>");
                // Its last tab closed, the browser window closes and the program ends.
                Assert.True(SpinWait.SpinUntil(() => Browsers(first).Length == 0, 10000));
            }
            finally
            {
                // Kills any browser still running on the page's url, whether or not the test
                // passed.
                foreach (var pid in Browsers(first)) Process.GetProcessById(pid).Kill();
            }
        }

        [Fact]
        public void Create_StartsTheBrowserBesideAProgramInAShallowFolder()
        {
            // RunPlugin's folder copied to one folder under the temporary folder: fewer than five parents.
            string program = Path.Combine(Path.GetTempPath(), "zx" + Guid.NewGuid().ToString("N"));
            // Copies only the files at the top level of RunPlugin's folder; subfolders are not
            // copied.
            Directory.CreateDirectory(program);
            foreach (var file in Directory.GetFiles(Path.Combine(ZExplorerProcess.Root, "examples/RunPlugin/bin/Debug/net48")))
                File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
            string page = ZExplorerProcess.Page("shallow page");
            try
            {
                // Only Create's url field is checked; Close's reply is not.
                InOrder(RunPluginIn(program, "ZExplorer Create {\"url\":\"" + page + "\"}", "ZExplorer Close"), "\"url\": \"" + page + "\",");
                Assert.True(SpinWait.SpinUntil(() => Browsers(page).Length == 0, 10000));
            }
            finally
            {
                foreach (var pid in Browsers(page)) Process.GetProcessById(pid).Kill();
                // The copied program folder is removed after any leftover browser has been killed.
                Directory.Delete(program, true);
            }
        }

        [Fact]
        public void Acquire_FindsTheRunningBrowserByItsProcessName()
        {
            // The browser is started outside the plugin, which then has to find the running
            // process itself.
            using (var zx = new ZExplorerProcess(ZExplorerProcess.Page("running page")))
            {
                // Waits until the tab's title has loaded before RunPlugin tries to acquire it.
                ZExplorerProcess.Until(() => zx.Browser.GetTitle(zx.AllTabs()[0].Value<int>("id")) == "running page");
                InOrder(RunPlugin("ZExplorer Acquire {\"value\":\"running page\",\"mode\":\"title\"}", "ZExplorer GetTitle"),
                    "\"title\": \"running page\",", "running page");
            }
        }

        /// <summary>The ZExplorer.exe processes started on this url (by their command line).</summary>
        private static int[] Browsers(string url) =>
            Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(n => n.All(char.IsDigit))
                .Where(n => { try { var c = File.ReadAllText("/proc/" + n + "/cmdline"); return c.Contains("ZExplorer.exe") && c.Contains(url); } catch (IOException) { return false; } })
                .Select(int.Parse).ToArray();
    }
}
