using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.WebBrowser;
using CYVARO.RPA.WebBrowser.Common;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The Edge (005) and FireFox (024) plugins as the loader loads their packages (out/packages/GUIEdge,
    /// GUIFireFox), against the browser stand-in stubs/BrowserExtensionHost started under each host's name.
    /// </summary>
    public class BrowserHosts : IDisposable
    {
        /// <summary>
        /// The folder five levels up from the test binary is taken as the repository root; the
        /// package, stub and example paths are all built from it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string HostBin = Path.Combine(Root, "stubs/BrowserExtensionHost/bin/Debug/net48");

        /// <summary>Per browser: the package, the host's program name, the extension's registry key.</summary>
        public static readonly Dictionary<string, string[]> Browsers = new Dictionary<string, string[]>
        {
            ["Edge"] = new[] { "GUIEdge", "CYVARO.RPA.NativeMessagingHostEdge", @"SOFTWARE\Microsoft\Edge\Extensions\badpelibibaolgkipoeccipldjmmbocd" },
            ["FireFox"] = new[] { "GUIFireFox", "CYVARO.RPA.NativeMessagingHostFireFox", @"Software\Mozilla\NativeMessagingHosts\ii.rpa.chromenativemsg" },
        };

        /// <summary>
        /// A unique folder per instance, so two fixtures never share pages or package copies.
        /// </summary>
        public readonly string Pages = Path.Combine(Path.GetTempPath(), "cyvaro_browser_" + Guid.NewGuid().ToString("N"));
        private readonly string packages;
        /// <summary>
        /// The hosts this fixture started; Dispose waits for each and kills it if needed.
        /// </summary>
        private readonly List<Process> hosts = new List<Process>();
        public readonly CYVARO.RPA.PluginLoader.PluginLoader Loader = new CYVARO.RPA.PluginLoader.PluginLoader();

        /// <summary>
        /// The class fixture always starts hosts; only the error tests pass false.
        /// </summary>
        public BrowserHosts() : this(true)
        {
        }

        /// <summary>
        /// Order matters: the lock is taken before any registry key or host. The packages are
        /// copied before Loader.Init reads that folder, and the hosts are started before Init. With
        /// start false nothing is registered or started, which leaves keys and hosts to the caller.
        /// </summary>
        internal BrowserHosts(bool start)
        {
            ownsLock = Lock();
            Directory.CreateDirectory(Pages);
            // Page A holds every element the selector tests use: a link to B, a text input, a
            // three-item list, a multi-select and a one-cell table inside div main.
            File.WriteAllText(Path.Combine(Pages, "a.html"), "<html><head><title>Page A</title></head><body><div id=\"main\" class=\"box\"><h1>Hello A</h1>"
                + "<a id=\"link\" href=\"b.html\">to B</a><input id=\"name\" type=\"text\" value=\"x\"><ul class=\"list\"><li>one</li><li>two</li><li>three</li></ul>"
                + "<select id=\"colour\" multiple><option>red</option><option>green</option></select><table id=\"sheet\"><tr><td>cell</td></tr></table></div></body></html>");
            File.WriteAllText(Path.Combine(Pages, "b.html"), "<html><head><title>Page B</title></head><body><p id=\"p\">This is B</p></body></html>");
            File.WriteAllText(Path.Combine(Pages, "long.html"), "<html><head><title>Page Long</title></head><body>"
                + string.Concat(Enumerable.Range(1, 100).Select(i => "<p>line " + i + "</p>")) + "</body></html>");
            // The loader reads only these two packages (as the core server reads its packages folder).
            packages = Path.Combine(Pages, "packages");
            // Each package folder's top-level files are copied, overwriting earlier copies; the
            // copy does not recurse into subfolders.
            foreach (var browser in Browsers.Values)
            {
                string from = Path.Combine(Root, "out/packages", browser[0]), to = Path.Combine(packages, browser[0]);
                Directory.CreateDirectory(to);
                foreach (var file in Directory.GetFiles(from))
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            if (start)
            {
                foreach (var browser in Browsers.Keys)
                {
                    // The extension key is written before its host starts, and both hosts open
                    // pages A and B.
                    Install(browser, true);
                    hosts.Add(StartHost(browser, Url("a.html"), Url("b.html")));
                }
            }
            Loader.Init(packages, AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// The plugins find a host by its process name and read the current user's registry, both shared
        /// by every test run on the machine: one run at a time holds this lock file (its pid inside) while
        /// it has hosts and keys; a lock whose process has ended is taken over.
        /// </summary>
        private static readonly string LockFile = Path.Combine(Path.GetTempPath(), "cyvaro_browser_hosts.lock");
        /// <summary>
        /// False when this process already held the lock, as when a second fixture runs in the same
        /// process, so only the instance that created the file deletes it.
        /// </summary>
        private readonly bool ownsLock;

        private static bool Lock()
        {
            var waited = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // CreateNew throws IOException when the file already exists, so only one
                    // process can create it; the pid written inside lets waiting runs check the
                    // owner.
                    using (var file = new FileStream(LockFile, FileMode.CreateNew))
                    using (var writer = new StreamWriter(file))
                        writer.Write(Process.GetCurrentProcess().Id);
                    return true;
                }
                catch (IOException)
                {
                }
                // A missing or unparsable file leaves owner at 0. If the owner is this process,
                // the lock is shared without being owned and false is returned.
                int.TryParse(File.Exists(LockFile) ? File.ReadAllText(LockFile) : "", out int owner);
                if (owner == Process.GetCurrentProcess().Id)
                    return false;
                try
                {
                    // GetProcessById throws ArgumentException when no process has that id, so a
                    // lock left by an ended run is deleted and creation retried without waiting;
                    // owner 0 skips this check and simply waits.
                    if (owner != 0) Process.GetProcessById(owner).Dispose();
                }
                catch (ArgumentException)
                {
                    File.Delete(LockFile);
                    continue;
                }
                // A live owner means polling every 500 ms until 10 minutes of total waiting have
                // passed.
                if (waited.Elapsed > TimeSpan.FromMinutes(10))
                    throw new TimeoutException("another test run holds " + LockFile);
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Pages go to the plugins as file URLs built from their absolute path, and the url mode of
        /// Acquire compares against exactly this text.
        /// </summary>
        public string Url(string page) => new Uri(Path.Combine(Pages, page)).AbsoluteUri;

        /// <summary>
        /// Runs an action on this browser's package. A null argument is sent as "{}" and anything
        /// else is serialised, so an anonymous object's property names become the JSON keys.
        /// </summary>
        public string Run(string browser, string action, object json = null) =>
            Loader.Run(Browsers[browser][0], action, json == null ? "{}" : JsonConvert.SerializeObject(json));

        /// <summary>Writes (or removes) the extension's key the plugin checks, as installing the extension does.</summary>
        public static void Install(string browser, bool installed)
        {
            // Removal passes false, so an absent key raises no error.
            if (installed)
                Registry.CurrentUser.CreateSubKey(Browsers[browser][2]).Close();
            else
                Registry.CurrentUser.DeleteSubKeyTree(Browsers[browser][2], false);
        }

        /// <summary>The stand-in as the plugin finds it: a process of the host's name (its Mono launcher), once it serves its pipes.</summary>
        public static Process StartHost(string browser, params string[] urls) => StartHostNamed(Browsers[browser][1], urls);

        /// <summary>The stand-in under the host name given (e.g. 360se's, which Chrome360Tests start).</summary>
        public static Process StartHostNamed(string name, params string[] urls)
        {
            // The host file is started with its own name plus .exe as the first argument and each
            // URL quoted after it; MONO_IOMAP=all lets Mono resolve paths whose case or separators
            // differ.
            var info = new ProcessStartInfo(Path.Combine(HostBin, name), name + ".exe " + string.Join(" ", urls.Select(u => "\"" + u + "\"")))
            {
                WorkingDirectory = HostBin, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var host = Process.Start(info);
            // Both streams are read asynchronously so neither pipe buffer fills and blocks the
            // host; stderr is drained and discarded.
            host.ErrorDataReceived += (s, e) => { };
            host.BeginErrorReadLine();
            var serving = new ManualResetEvent(false);
            // The host counts as ready at its first output line starting with its own name; one
            // that prints none within 30 s is killed and the start fails.
            host.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith(name)) serving.Set(); };
            host.BeginOutputReadLine();
            if (!serving.WaitOne(30000))
            {
                host.Kill();
                throw new TimeoutException(name + " did not start");
            }
            return host;
        }

        public void Dispose()
        {
            foreach (var browser in Browsers.Keys)
            {
                try { Run(browser, "CloseAll"); } catch (Exception) { }
                try { Install(browser, false); } catch (IOException) { }
            }
            foreach (var host in hosts)
            {
                if (!host.WaitForExit(5000)) host.Kill();
                host.Dispose();
            }
            Directory.Delete(Pages, true);
            if (ownsLock)
                File.Delete(LockFile);
        }
    }

    /// <summary>
    /// All tests here share one BrowserHosts, so the same two hosts and their tabs; each test first
    /// acquires the tab it needs and leaves tabs where the next expects them.
    /// </summary>
    public class EdgeFireFoxTests : IClassFixture<BrowserHosts>
    {
        private readonly BrowserHosts b;

        public EdgeFireFoxTests(BrowserHosts hosts)
        {
            b = hosts;
        }

        private static JObject Json(string text) => JObject.Parse(text);

        [Theory]
        [InlineData("Edge")]
        [InlineData("FireFox")]
        public void Acquire_FindsATabByTitleOrUrl_ExactlyThenAsPattern_AndActivatesIt(string browser)
        {
            // In title mode an exact title wins; "P.ge A" equals no title, so it only matches as a
            // regular expression.
            var byTitle = Json(b.Run(browser, "Acquire", new { value = "Page B", mode = "title" }));
            Assert.Equal("Page B", (string)byTitle["title"]);
            Assert.Equal(true, (bool)byTitle["active"]);

            var byPattern = Json(b.Run(browser, "Acquire", new { value = "P.ge A", mode = "title" }));
            Assert.Equal("Page A", (string)byPattern["title"]);

            var byUrl = Json(b.Run(browser, "Acquire", new { value = b.Url("b.html"), mode = "url" }));
            // Finding B by URL gives the same tab id as by title; then Active answers empty text
            // and IsExistTab answers true.
            Assert.Equal((int)byTitle["id"], (int)byUrl["id"]);
            Assert.Equal("", b.Run(browser, "Active"));
            Assert.Equal("true", b.Run(browser, "IsExistTab"));
        }

        [Theory]
        [InlineData("Edge", "get_tab_was_null")]
        [InlineData("FireFox", "Exit_Error")]
        public void Acquire_TakesTheIndexthMatchingTab_AndMatchesOnlyTheFieldTheModeNames(string browser, string noTab)
        {
            // Shared with ChromeTests, which gets a runner bound to this browser, the two titles,
            // B's URL and this browser's no-tab error: get_tab_was_null for Edge, Exit_Error for
            // FireFox.
            ChromeTests.AcquireByIndexAndMode((action, json) => b.Run(browser, action, json), "Page A", "Page B", b.Url("b.html"), noTab);
        }

        [Theory]
        [InlineData("Edge")]
        [InlineData("FireFox")]
        public void Navigation_MovesThroughTheTabsHistory_AndReadsTitleUrlDetailAndDocument(string browser)
        {
            // Navigating inside tab B makes its history B then Long; the final GoBack returns the
            // shared tab to B for the following tests.
            b.Run(browser, "Acquire", new { value = "Page B", mode = "title" });
            Assert.Equal("Page Long", (string)Json(b.Run(browser, "Navigate", new { url = b.Url("long.html") }))["title"]);
            Assert.Equal("Page Long", b.Run(browser, "GetTitle"));
            b.Run(browser, "GoBack");
            Assert.Equal(b.Url("b.html"), b.Run(browser, "GetUrl"));
            b.Run(browser, "GoForward");
            Assert.Equal("Page Long", b.Run(browser, "GetTabDetail", new { value = "title" }));
            Assert.Equal("", b.Run(browser, "ReLoad"));
            Assert.Equal("", b.Run(browser, "Stop"));
            // Wait takes a timeout in milliseconds and answers true once the page has loaded.
            Assert.Equal("true", b.Run(browser, "Wait", new { timeout = 2000 }));
            Assert.Equal("true", b.Run(browser, "IsLoaded"));
            Assert.Contains("<p>line 100</p>", b.Run(browser, "GetDocument"));
            b.Run(browser, "GoBack");
            Assert.Equal("Page B", b.Run(browser, "GetTitle"));
        }

        [Theory]
        [InlineData("Edge")]
        [InlineData("FireFox")]
        public void CookiesScrollAndScripts_AreAnsweredFromTheTabsState(string browser)
        {
            b.Run(browser, "Acquire", new { value = "Page B", mode = "title" });
            // The cookie is itself a JSON string inside value, tied to the url; after RemoveCookie
            // by name that url has no cookies left.
            b.Run(browser, "SetCookie", new { url = "http://shop.test/", value = "{\"name\":\"sid\",\"value\":\"42\"}" });
            var cookies = JArray.Parse(b.Run(browser, "GetCookies", new { url = "http://shop.test/" }));
            Assert.Equal("42", (string)cookies.Single()["value"]);
            b.Run(browser, "RemoveCookie", new { url = "http://shop.test/", name = "sid" });
            Assert.Empty(JArray.Parse(b.Run(browser, "GetCookies", new { url = "http://shop.test/" })));

            b.Run(browser, "Navigate", new { url = b.Url("long.html") });
            // Scroll also takes its settings as a JSON string, and GetScroll answers an object
            // whose scrollTop is the 300 set.
            b.Run(browser, "Scroll", new { value = "{\"scrollTop\":300}" });
            Assert.Equal(300, (int)Json(b.Run(browser, "GetScroll"))["scrollTop"]);

            // The page script gets its parameters split on commas; the element script gets the element.
            Assert.Equal("Page Long-7", b.Run(browser, "Executejs", new { title = "", url = "", scriptCode = "function(a){return document.title + a}", @params = "-7" }));
            // The selector's steps are a tab step for title Page A with equal pattern, an h1 step,
            // and a trailing common step naming the browser; the element script's parameters come
            // as a JSON array, not a comma list.
            string selector = "[{\"type\":\"normal\",\"name\":\"tab\",\"props\":[{\"name\":\"title\",\"value\":\"Page A\",\"pattern\":\"equal\"}]},"
                + "{\"type\":\"normal\",\"name\":\"h1\",\"props\":[]},{\"type\":\"common\",\"name\":\"" + browser + "\",\"props\":[{\"name\":\"version\",\"value\":\"1.0\"}]}]";
            Assert.Equal("Hello A!", b.Run(browser, "ElementExecutejs", new { selector, scriptCode = "function(s){return element.innerText + s}", @params = "[\"!\"]" }));
            // A fractional parameter is written with a dot whatever the caller's culture.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so a parameter formatted by the current culture would
            // differ; finally restores the original culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", b.Run(browser, "ElementExecutejs", new { selector, scriptCode = "function(n){return n}", @params = "[1.5]" }));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Tab Long goes back to B, so B is where the other tests find it.
            b.Run(browser, "Acquire", new { value = "Page Long", mode = "title" });
            b.Run(browser, "GoBack");
        }

        [Theory]
        [InlineData("Edge", "edge")]
        [InlineData("FireFox", "firefox")]
        public void BrowserAction_PicksTheDriverByBrowserType_AndWorksOnTheActiveTab(string browser, string browserType)
        {
            b.Run(browser, "Acquire", new { value = "Page A", mode = "title" });
            // browserType picks the driver: edge and firefox give one that talks to these hosts,
            // and an unknown type such as opera gives null.
            var action = BrowserAction.GetActionBase(new BrowserParams { browserType = browserType });
            Assert.NotNull(action);
            Assert.Equal("Page A", action.GetTitle());
            Assert.Equal("Page B", (string)JObject.Parse(action.Navigate(b.Url("b.html")))["title"]);
            // Navigate answered the new page's JSON from tab A; GoBack returns that tab to a.html.
            action.GoBack();
            Assert.Equal(b.Url("a.html"), action.GetUrl());
            Assert.Null(BrowserAction.GetActionBase(new BrowserParams { browserType = "opera" }));
        }

        [Theory]
        [InlineData("Edge")]
        [InlineData("FireFox")]
        public void GuiOperator_FindsElementsBySelector_ReadsThem_BuildsTheirSelectors_AndCollectsData(string browser)
        {
            // The ability is looked up as the package name plus ".GuiOperator", so each browser
            // gets its own operator.
            var op = InstanceManager.GetAbility<IGuiOperator_6_3_0>(BrowserHosts.Browsers[browser][0] + ".GuiOperator");
            // Puts the element steps between a tab step for Page A and the browser's common step,
            // the shape every selector in this test uses.
            string Selector(string steps) => "[{\"type\":\"normal\",\"name\":\"tab\",\"props\":[{\"name\":\"title\",\"value\":\"Page A\",\"pattern\":\"equal\"}]}," + steps
                + ",{\"type\":\"common\",\"name\":\"" + browser + "\",\"props\":[{\"name\":\"version\",\"value\":\"1.0\"}]}]";

            var link = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = Selector("{\"type\":\"normal\",\"name\":\"a\",\"props\":[{\"name\":\"id\",\"value\":\"link\"}]}") });
            Assert.Equal("to B", link.GetText());
            Assert.Equal("b.html", link.GetElementAttribute("href"));
            // A node found by selector has no automation element, yet gives its selector.
            Assert.Contains("\"link\"", link.NodeSelector);
            // The table check asks the browser's active tab.
            b.Run(browser, "Acquire", new { value = "Page A", mode = "title" });
            // The cast reaches the node's table members: a td counts as a table element, and its
            // table selector names the sheet table.
            var cell = (IGuiNode_6_1_0)op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = Selector("{\"type\":\"normal\",\"name\":\"td\",\"props\":[]}") });
            Assert.True(cell.IsTable);
            Assert.Contains("\"sheet\"", cell.TableNodeSelector);

            // One value that matches one option selects it.
            var colour = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = Selector("{\"type\":\"normal\",\"name\":\"select\",\"props\":[{\"name\":\"id\",\"value\":\"colour\"}]}") });
            // The select mode goes in as an int and the values as a JSON array; the document is
            // then read from the acquired tab A to see the selected option.
            colour.SetElementMultipleSelect((int)ElementSelectType.SelectByValue, "[\"green\"]");
            b.Run(browser, "Acquire", new { value = "Page A", mode = "title" });
            Assert.Contains("<option selected=\"selected\">green</option>", b.Run(browser, "GetDocument"));

            string items = Selector("{\"type\":\"normal\",\"name\":\"ul\",\"props\":[]},{\"type\":\"normal\",\"name\":\"li\",\"props\":[]}");
            // ul then li finds all three list items, each given as an id path whose last step is
            // /LI.
            var ids = JArray.Parse(op.GetElementFromSelectorAll(new GetElementFromSelectorParams { Selector = items }));
            Assert.Equal(3, ids.Count);
            Assert.EndsWith("/LI", (string)ids[0]);

            // Each found element's own selector, under the caller's tab step, finds it again.
            var built = JArray.Parse(((IGuiQuerySelectorOperator)op).BuildSelectors(JsonConvert.SerializeObject(new QuerySelectorParams { Selector = items, ElementIds = ids.ToString() })));
            var second = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = (string)built[1] });
            Assert.Equal("two", second.GetText());

            // The extracted steps become the one column's props, and the first step alone is the
            // shared parent. An empty CollectAttrName collects text, giving one single-value row
            // per li in page order.
            var column = JsonConvert.DeserializeObject<List<SelectorProps>>(ExtractSteps(items));
            var rows = op.CollectDataBySelector(new ParamCollectDataBySelectorModel
            {
                SameParentsProps = column.Take(1).ToList(),
                SelectorDataList = new List<CollectData_SelectorData> { new CollectData_SelectorData { Selector = column, CollectAttrName = "" } },
            });
            Assert.Equal(new[] { "one", "two", "three" }, rows.Select(r => r.Single()));
        }

        [Theory]
        [InlineData("Edge", "CYVARO.RPA.Plugin.Edge.EdgeConnection", "8440b9eb7d03917b2509b5baeab2a299ce257eb0")]
        [InlineData("FireFox", "CYVARO.RPA.Plugin.FireFox.FireFoxConnection", "66819f50ea4d7ec659d7013416a623f1fd8ca6da")]
        public void PipeConnection_DropsTheLateReplyOfATimedOutSend_AndAnswersTheNextSendWithItsOwn(string browser, string connection, string pipeId)
        {
            // Acquire's tab id is reused in the raw pipe messages below.
            int tab = (int)Json(b.Run(browser, "Acquire", new { value = "Page A", mode = "title" }))["id"];
            // The raw pipe the plugin falls back to when the plugin service does not answer.
            var type = InstanceManager.GetAssembly(connection.Substring(0, connection.LastIndexOf('.'))).GetType(connection, true);
            // Single requires exactly one running host of that name; the lock keeps other runs'
            // hosts away.
            int host = Process.GetProcessesByName(BrowserHosts.Browsers[browser][1]).Single().Id;
            var pipe = (IBrowserConnection)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { pipeId + "_" + host }, null);
            pipe.Start();
            try
            {
                Assert.True(pipe.IsConnected);
                // A picture of the tab takes the stand-in longer than 1 ms: that Send times out and its reply comes later.
                Assert.Null(pipe.Send("tabs.captureVisibleTab", new JObject { { "tabId", tab }, { "format", "png" } }, 1));
                // Had the late capture reply been taken for this send, its content would not be
                // pong; ping and tabs.get each get their own reply within 5 s.
                Assert.Equal("pong", (string)pipe.Send("ping", new JObject(), 5000).Result.Content);
                Assert.Equal(tab, (int)pipe.Send("tabs.get", new JObject { { "tabId", tab } }, 5000).Result.Content["id"]);
            }
            finally
            {
                // Stop runs even when an assert fails, so the pipe is closed before the next test.
                pipe.Stop();
            }
        }

        private static string ExtractSteps(string selector) => CYVARO.RPA.WinAutomation.CommonUtility.ExtractViewData.ExtractSelectors(selector);

        [Theory]
        [InlineData("Edge")]
        [InlineData("FireFox")]
        public void RunPlugin_RunsTheDriverInThePluginProcess(string browser)
        {
            // The runner's process mode reads the real out/packages folder rather than the
            // fixture's copy and takes one request per input line: package, action and optional
            // JSON.
            string runPlugin = Path.Combine(BrowserHosts.Root, "examples/RunPlugin/bin/Debug/net48/RunPlugin.exe");
            // A session: one request a line on standard input, all on the same plugin process.
            var info = new ProcessStartInfo("mono", $"\"{runPlugin}\" process \"{Path.Combine(BrowserHosts.Root, "out/packages")}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath(),
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var run = Process.Start(info))
            {
                string plugin = BrowserHosts.Browsers[browser][0];
                run.StandardInput.WriteLine(plugin + " Acquire {\"value\":\"Page A\",\"mode\":\"title\"}");
                run.StandardInput.WriteLine(plugin + " GetTitle");
                // Closing standard input ends the session, so the runner exits after both
                // requests.
                run.StandardInput.Close();
                // stderr is read asynchronously while stdout is read to the end, so a full stderr
                // pipe cannot stall the runner; its text is never checked.
                var error = run.StandardError.ReadToEndAsync();
                string output = run.StandardOutput.ReadToEnd();
                Assert.True(run.WaitForExit(60000));
                // Lines are trimmed so a trailing carriage return does not spoil the match, and
                // GetTitle's answer must be a line of its own.
                Assert.Contains("Page A", output.Split('\n').Select(l => l.Trim()));
            }
        }
    }

    /// <summary>
    /// The plugins' own errors: no extension, no host, a tab that does not exist, a closed tab; and
    /// closing a tab and all of them (the stand-in ends with its last tab).
    /// </summary>
    public class EdgeFireFoxErrorTests
    {
        [Theory]
        [InlineData("Edge", "msedge.exe", "CYVARO.RPA.Plugin.Edge.Edge", "FindEdgePathInRegistry")]
        [InlineData("FireFox", "firefox.exe", "CYVARO.RPA.Plugin.FireFox.FireFox", "FindChromePathInRegistry")]
        public void Create_StartsTheBrowserPathThatAppPathsNames(string browser, string exe, string type, string find)
        {
            // Create hands this path to kernel32's CreateProcess, which Mono does not have: the start
            // itself is followed through the code.
            using (var b = new BrowserHosts(false))
            {
                string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe;
                string host = Path.Combine(BrowserHosts.HostBin, BrowserHosts.Browsers[browser][1] + ".exe");
                try
                {
                    using (var appPath = Registry.LocalMachine.CreateSubKey(key))
                        appPath.SetValue("", host);
                    Assert.Equal(host, Find(type, find));
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                }
            }
        }

        /// <summary>
        /// The assembly is named by the type name without its last segment; the method is found as
        /// public and invoked with no instance and no arguments, so it must be static and
        /// parameterless.
        /// </summary>
        private static string Find(string type, string method) => (string)InstanceManager.GetAssembly(type.Substring(0, type.LastIndexOf('.')))
            .GetType(type, true).GetMethod(method).Invoke(null, null);

        [Theory]
        [InlineData("Edge", "UIAEdgeWebdriverNotExist", "UIAEdgeWebdriverNotRunning", "get_tab_was_null")]
        [InlineData("FireFox", "FireFoxExtensionNotInstalled", "LaunchFireFoxFailed", "Exit_Error")]
        public void MissingExtensionHostOrTab_AndClosedTabs_AnswerThePluginsErrors(string browser, string notInstalled, string notRunning, string noTab)
        {
            // Each stage of setup brings its own error: no key gives the not-installed error, a
            // key without a host process gives not-running, and a host without the title gives the
            // no-tab error.
            using (var b = new BrowserHosts(false))
            {
                BrowserHosts.Install(browser, false);
                Assert.Contains(notInstalled, b.Run(browser, "Acquire", new { value = "Page A", mode = "title" }));
                BrowserHosts.Install(browser, true);
                Assert.Contains(notRunning, b.Run(browser, "Acquire", new { value = "Page A", mode = "title" }));

                using (var host = BrowserHosts.StartHost(browser, b.Url("a.html"), b.Url("b.html")))
                {
                    try
                    {
                        Assert.Contains(noTab, b.Run(browser, "Acquire", new { value = "No such page", mode = "title" }));
                        b.Run(browser, "Acquire", new { value = "Page A", mode = "title" });
                        // After Close of tab A, reading its title and acquiring A again both
                        // answer no tab, while B is still found.
                        Assert.Equal("", b.Run(browser, "Close"));
                        Assert.Contains(noTab, b.Run(browser, "GetTitle"));
                        Assert.Contains(noTab, b.Run(browser, "Acquire", new { value = "Page A", mode = "title" }));
                        Assert.Equal("Page B", (string)JObject.Parse(b.Run(browser, "Acquire", new { value = "Page B", mode = "title" }))["title"]);
                        Assert.Equal("", b.Run(browser, "CloseAll"));
                        Assert.True(host.WaitForExit(10000));
                        Assert.Contains(notRunning, b.Run(browser, "Acquire", new { value = "Page B", mode = "title" }));
                    }
                    finally
                    {
                        // A host that did not exit is killed and the extension key removed again,
                        // even when an assert failed.
                        if (!host.HasExited) host.Kill();
                        BrowserHosts.Install(browser, false);
                    }
                }
            }
        }
    }
}
