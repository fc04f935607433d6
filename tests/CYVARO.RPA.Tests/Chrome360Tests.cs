/*
 * Tests the GUI360se plugin end to end, as its package is loaded by the PluginLoader. The
 * Browser360 fixture writes three HTML pages into a fresh temp folder, copies the plugin's package
 * beside them, and starts a browser host opened on pages a and b. Each fact drives the plugin by
 * action name through Run (JSON in, string out) or through the GuiOperator ability that
 * InstanceManager hands out. Chrome360Tests shares one fixture across its facts, so most facts put
 * their tab back with GoBack before they end. Chrome360ErrorTests builds its own fixtures without
 * a host, to see the plugin's error answers and its registry path lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    /// The 360se plugin (021) as the loader loads its package (out/packages/GUI360se), against the browser
    /// stand-in started under 360's host name.
    /// </summary>
    public class Browser360 : IDisposable
    {
        /// <summary>
        /// Doubles as the package folder under out/packages and as the prefix of the GuiOperator
        /// ability key.
        /// </summary>
        public const string Plugin = "GUI360se";
        public const string HostName = "CYVARO.RPA.NativeMessagingHost360";

        /// <summary>
        /// A GUID in "N" form gives each fixture its own folder; Dispose deletes it with everything
        /// in it.
        /// </summary>
        public readonly string Pages = Path.Combine(Path.GetTempPath(), "cyvaro_360_" + Guid.NewGuid().ToString("N"));
        public readonly CYVARO.RPA.PluginLoader.PluginLoader Loader = new CYVARO.RPA.PluginLoader.PluginLoader();
        /// <summary>
        /// Stays null when the fixture is built with start false.
        /// </summary>
        private Process host;

        /// <summary>
        /// xUnit builds the class fixture through this constructor, so Chrome360Tests always has a
        /// running host.
        /// </summary>
        public Browser360() : this(true)
        {
        }

        /// <summary>
        /// With start false no host runs, so the error facts can see the plugin's answers without a
        /// browser and then start one themselves.
        /// </summary>
        internal Browser360(bool start)
        {
            Directory.CreateDirectory(Pages);
            // The tests look up these elements: input#name with value x, a ul of three li, table#t
            // with a header row and two data rows, and a link to b.html.
            File.WriteAllText(Path.Combine(Pages, "a.html"), "<html><head><title>360 A</title></head><body><div id=\"main\"><h1>Hello A</h1>"
                + "<a id=\"link\" href=\"b.html\">to B</a><input id=\"name\" type=\"text\" value=\"x\"><ul class=\"list\"><li>one</li><li>two</li><li>three</li></ul>"
                + "<table id=\"t\"><tr><th>item</th><th>qty</th></tr><tr><td>pen</td><td>2</td></tr><tr><td>ink</td><td>5</td></tr></table></div></body></html>");
            File.WriteAllText(Path.Combine(Pages, "b.html"), "<html><head><title>360 B</title></head><body><p id=\"p\">This is B</p></body></html>");
            File.WriteAllText(Path.Combine(Pages, "long.html"), "<html><head><title>360 Long</title></head><body>"
                + string.Concat(Enumerable.Range(1, 100).Select(i => "<p>line " + i + "</p>")) + "</body></html>");
            // The loader reads only this package, as the core server reads its packages folder.
            string from = Path.Combine(BrowserHosts.Root, "out/packages", Plugin), to = Path.Combine(Pages, "packages", Plugin);
            Directory.CreateDirectory(to);
            // Only the files at the top of the package folder are copied, and existing ones are
            // overwritten.
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            if (start)
                host = StartHost();
            // The loader reads the package copy under Pages, so this fixture sees only GUI360se.
            Loader.Init(Path.Combine(Pages, "packages"), AppDomain.CurrentDomain.BaseDirectory);
        }

        public string Url(string page) => new Uri(Path.Combine(Pages, page)).AbsoluteUri;

        /// <summary>
        /// The host opens two tabs, a.html and then b.html.
        /// </summary>
        public Process StartHost() => BrowserHosts.StartHostNamed(HostName, Url("a.html"), Url("b.html"));

        /// <summary>
        /// With no json the plugin gets "{}"; anonymous objects are serialized with their member
        /// names as keys.
        /// </summary>
        public string Run(string action, object json = null) =>
            Loader.Run(Plugin, action, json == null ? "{}" : JsonConvert.SerializeObject(json));

        public void Dispose()
        {
            // The plugin drops its connection (as the core server has it do after its work), so
            // that the next browser is joined afresh: a host killed here leaves its pipe's socket
            // file, which Mono's net.pipe client would wait on for ever.
            InstanceManager.GetAbility<IGuiOperator>(Plugin + ".GuiOperator").Release();
            // The host may have ended already, for example after its last tab was closed.
            if (host != null)
            {
                if (!host.HasExited) host.Kill();
                host.Dispose();
            }
            Directory.Delete(Pages, true);
        }
    }

    /// <summary>
    /// One Browser360 serves every fact here, so the active tab, its history and its cookies carry
    /// over; each fact Acquires its tab first.
    /// </summary>
    public class Chrome360Tests : IClassFixture<Browser360>
    {
        private readonly Browser360 b;

        public Chrome360Tests(Browser360 browser)
        {
            b = browser;
        }

        private static JObject Json(string text) => JObject.Parse(text);

        /// <summary>A selector as the studio keeps it: the tab step, the element steps, the common part.</summary>
        internal static string Selector(string title, string steps) => "[{\"type\":\"normal\",\"name\":\"tab\",\"props\":[{\"name\":\"title\",\"value\":\"" + title + "\",\"pattern\":\"equal\"}]},"
            + steps + ",{\"type\":\"common\",\"name\":\"GUI360se\",\"props\":[{\"name\":\"version\",\"value\":\"1.0\"}]}]";

        [Fact]
        public void Acquire_FindsATabByTitleOrUrl_ExactlyThenAsPattern_AndActivatesIt()
        {
            // Acquire answers the tab as JSON with title, active and id.
            var byTitle = Json(b.Run("Acquire", new { value = "360 B", mode = "title" }));
            Assert.Equal("360 B", (string)byTitle["title"]);
            Assert.Equal(true, (bool)byTitle["active"]);

            // "3.0 A" equals no title, so it is matched as a pattern, the '.' matching the '6' of
            // "360 A".
            var byPattern = Json(b.Run("Acquire", new { value = "3.0 A", mode = "title" }));
            Assert.Equal("360 A", (string)byPattern["title"]);

            // The url mode finds the same tab as the title search, shown by the equal ids.
            var byUrl = Json(b.Run("Acquire", new { value = b.Url("b.html"), mode = "url" }));
            Assert.Equal((int)byTitle["id"], (int)byUrl["id"]);
            // Active answers an empty string; IsExistTab answers "true" for the acquired tab.
            Assert.Equal("", b.Run("Active"));
            Assert.Equal("true", b.Run("IsExistTab"));
        }

        [Fact]
        public void Acquire_TakesTheIndexthMatchingTab_AndMatchesOnlyTheFieldTheModeNames()
        {
            // A shared helper drives this plugin through b.Run with its titles, a url and the
            // error text it expects.
            ChromeTests.AcquireByIndexAndMode(b.Run, "360 A", "360 B", b.Url("b.html"), "get_tab_was_null");
        }

        [Fact]
        public void Navigation_MovesThroughTheTabsHistory_AndReadsTitleUrlDetailAndDocument()
        {
            // The history of tab B becomes b.html, then long.html.
            b.Run("Acquire", new { value = "360 B", mode = "title" });
            Assert.Equal("360 Long", (string)Json(b.Run("Navigate", new { url = b.Url("long.html") }))["title"]);
            Assert.Equal("360 Long", b.Run("GetTitle"));
            b.Run("GoBack");
            Assert.Equal(b.Url("b.html"), b.Run("GetUrl"));
            b.Run("GoForward");
            Assert.Equal("360 Long", b.Run("GetTabDetail", new { value = "title" }));
            // ReLoad and Stop answer empty strings; Wait with a timeout of 2000 answers "true".
            Assert.Equal("", b.Run("ReLoad"));
            Assert.Equal("", b.Run("Stop"));
            Assert.Equal("true", b.Run("Wait", new { timeout = 2000 }));
            Assert.Equal("true", b.Run("IsLoaded"));
            Assert.Contains("<p>line 100</p>", b.Run("GetDocument"));
            // Back to b.html, so tab B is titled "360 B" again for the facts that follow.
            b.Run("GoBack");
            Assert.Equal("360 B", b.Run("GetTitle"));
        }

        [Fact]
        public void CookiesScrollScriptsAndDownloads_AreAnsweredFromTheTabsState()
        {
            b.Run("Acquire", new { value = "360 B", mode = "title" });
            // The cookie is itself a JSON string nested inside the request.
            b.Run("SetCookie", new { url = "http://shop.test/", value = "{\"name\":\"sid\",\"value\":\"42\"}" });
            Assert.Equal("42", (string)JArray.Parse(b.Run("GetCookies", new { url = "http://shop.test/" })).Single()["value"]);
            b.Run("RemoveCookie", new { url = "http://shop.test/", name = "sid" });
            Assert.Empty(JArray.Parse(b.Run("GetCookies", new { url = "http://shop.test/" })));

            b.Run("Navigate", new { url = b.Url("long.html") });
            // The scroll position is also a JSON string; GetScroll reads 300 back.
            b.Run("Scroll", new { value = "{\"scrollTop\":300}" });
            Assert.Equal(300, (int)Json(b.Run("GetScroll"))["scrollTop"]);

            // With empty title and url the script runs on the active tab, now on long.html: "360
            // Long" plus the argument "-7".
            Assert.Equal("360 Long-7", b.Run("Executejs", new { title = "", url = "", scriptCode = "function(a){return document.title + a}", @params = "-7" }));
            // The params array's items become the arguments and element is the h1 found in tab A:
            // "Hello A" plus "!".
            Assert.Equal("Hello A!", b.Run("ElementExecutejs", new { selector = Selector("360 A", "{\"type\":\"normal\",\"name\":\"h1\",\"props\":[]}"), scriptCode = "function(s){return element.innerText + s}", @params = "[\"!\"]" }));

            // DownloadUrl copies the completed download to saveFile and answers its id.
            b.Run("Acquire", new { value = "360 Long", mode = "title" });
            string saved = Path.Combine(b.Pages, "saved.html");
            // The answer is the download id as a number string.
            Assert.True(int.Parse(b.Run("DownloadUrl", new { downLoadUrl = b.Url("b.html"), saveFile = saved })) > 0);
            Assert.Contains("This is B", File.ReadAllText(saved));
            // Tab B goes back from long.html to b.html.
            b.Run("GoBack");
        }

        [Fact]
        public void BrowserAction_PicksThe360DriverByBrowserType_AndWorksOnTheActiveTab()
        {
            b.Run("Acquire", new { value = "360 A", mode = "title" });
            // The browserType selects the driver, which then works on the active tab A.
            var action = BrowserAction.GetActionBase(new BrowserParams { browserType = "GUI360se" });
            Assert.NotNull(action);
            Assert.Equal("360 A", action.GetTitle());
            Assert.Equal("360 B", (string)JObject.Parse(action.Navigate(b.Url("b.html")))["title"]);
            // Navigate took tab A to b.html; GoBack returns it to a.html.
            action.GoBack();
            Assert.Equal(b.Url("a.html"), action.GetUrl());
        }

        [Fact]
        public void GuiOperator_FindsReadsAndActsOnElements_BuildsTheirSelectors_AndCollectsData()
        {
            // The operator is fetched by its key and cast to the 6.3.0 interface.
            var op = InstanceManager.GetAbility<IGuiOperator_6_3_0>(Browser360.Plugin + ".GuiOperator");
            Assert.Equal("GUI360se", op.GuiType.ToString());
            b.Run("Acquire", new { value = "360 A", mode = "title" });

            var input = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = Selector("360 A", "{\"type\":\"normal\",\"name\":\"input\",\"props\":[{\"name\":\"id\",\"value\":\"name\"}]}") });
            Assert.Equal("x", input.GetElementAttribute("value"));
            // The input keeps "typed" in the shared page for the rest of the class.
            input.SetText("typed", 0, false);
            Assert.Equal("typed", input.GetElementAttribute("value"));

            string items = Selector("360 A", "{\"type\":\"normal\",\"name\":\"ul\",\"props\":[]},{\"type\":\"normal\",\"name\":\"li\",\"props\":[]}");
            // One element id per li, so three.
            var ids = JArray.Parse(op.GetElementFromSelectorAll(new GetElementFromSelectorParams { Selector = items }));
            Assert.Equal(3, ids.Count);

            // The selectors the plugin builds are 360se's (their common part names GUI360se) and find the element again.
            // (360's GuiOperator has BuildSelectors without declaring IGuiQuerySelectorOperator.)
            string buildParams = JsonConvert.SerializeObject(new QuerySelectorParams { Selector = items, ElementIds = ids.ToString() });
            // Invoked by reflection; built[1] is the selector of the second li, which finds "two"
            // again.
            var built = JArray.Parse((string)op.GetType().GetMethod("BuildSelectors").Invoke(op, new object[] { buildParams }));
            Assert.Equal("GUI360se", (string)JArray.Parse((string)built[1]).Last["name"]);
            Assert.Equal("two", op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = (string)built[1] }).GetText());

            // Columns by selector under their common parent, and a table by its own selector.
            var column = JsonConvert.DeserializeObject<List<SelectorProps>>(CYVARO.RPA.WinAutomation.CommonUtility.ExtractViewData.ExtractSelectors(items));
            var other = JsonConvert.DeserializeObject<List<SelectorProps>>(CYVARO.RPA.WinAutomation.CommonUtility.ExtractViewData.ExtractSelectors(
                Selector("360 A", "{\"type\":\"normal\",\"name\":\"ul\",\"props\":[]},{\"type\":\"normal\",\"name\":\"span\",\"props\":[]}")));
            var model = new ParamCollectDataBySelectorModel
            {
                SelectorDataList = new List<CollectData_SelectorData> { new CollectData_SelectorData { Selector = column, CollectAttrName = "" }, new CollectData_SelectorData { Selector = other } },
            };
            // Two entries come back for the li and span selectors under the ul; the collection
            // below keeps only the li column, with the column's first props as its common parent.
            Assert.Equal(2, op.GetSameParentsProps(model).Count);
            model.SameParentsProps = column.Take(1).ToList();
            model.SelectorDataList.RemoveAt(1);
            // Each row holds one value, one per li, in page order.
            Assert.Equal(new[] { "one", "two", "three" }, op.CollectDataBySelector(model).Select(r => r.Single()));

            var table = JsonConvert.DeserializeObject<List<SelectorProps>>(CYVARO.RPA.WinAutomation.CommonUtility.ExtractViewData.ExtractSelectors(
                Selector("360 A", "{\"type\":\"normal\",\"name\":\"table\",\"props\":[{\"name\":\"id\",\"value\":\"t\"}]}")));
            // IsTable reads table t by rows: rows[0] is the header, rows[1] the pen row, rows[2]
            // the ink row.
            var rows = op.CollectDataBySelector(new ParamCollectDataBySelectorModel { IsTable = true, SelectorDataList = new List<CollectData_SelectorData> { new CollectData_SelectorData { Selector = table } } });
            Assert.Equal(new[] { "ink", "5" }, rows[2]);

            // A simulated click at the centre goes through the extension: the link opens B in the tab.
            var link = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = Selector("360 A", "{\"type\":\"normal\",\"name\":\"a\",\"props\":[{\"name\":\"id\",\"value\":\"link\"}]}") });
            // A simulated click at the element's centre goes through the extension, which follows
            // the link.
            link.MouseClick(0, 0, new UiElementClickParams { operateType = (int)MouseClickType.Simulate, cursorPos = (int)CursorPos.Center });
            Assert.Equal("360 B", b.Run("GetTitle"));
            // Tab A goes back to a.html for the other facts.
            b.Run("GoBack");
        }

        [Fact]
        public void RunPlugin_RunsA360SessionInThePluginProcess()
        {
            string runPlugin = Path.Combine(BrowserHosts.Root, "examples/RunPlugin/bin/Debug/net48/RunPlugin.exe");
            // RunPlugin runs under mono in its process mode over the whole packages folder.
            var info = new ProcessStartInfo("mono", $"\"{runPlugin}\" process \"{Path.Combine(BrowserHosts.Root, "out/packages")}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath(),
            };
            // MONO_IOMAP=all lets Mono accept Windows-style path casing and separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var run = Process.Start(info))
            {
                // One command per line: plugin, action, then optional JSON arguments.
                run.StandardInput.WriteLine("GUI360se Acquire {\"value\":\"360 A\",\"mode\":\"title\"}");
                run.StandardInput.WriteLine("GUI360se Navigate {\"url\":\"" + b.Url("long.html") + "\"}");
                run.StandardInput.WriteLine("GUI360se GetTitle");
                run.StandardInput.WriteLine("GUI360se GoBack");
                run.StandardInput.WriteLine("GUI360se GetUrl");
                // Closing stdin ends the input, so RunPlugin can finish and exit.
                run.StandardInput.Close();
                // Reading stderr at the same time keeps a full error pipe from blocking the child
                // while stdout is read to its end.
                var error = run.StandardError.ReadToEndAsync();
                // Trimming drops the carriage returns left by splitting on '\n'.
                var lines = run.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).ToList();
                Assert.True(run.WaitForExit(60000));
                // Navigate's answer lists "360 Long", and GetUrl after GoBack gives a.html.
                Assert.Contains("360 Long", lines);
                Assert.Contains(b.Url("a.html"), lines);
            }
        }
    }

    /// <summary>
    /// The 360se plugin's own errors (no host, a tab that does not exist, a closed tab), closing, and
    /// the browser path Create starts.
    /// </summary>
    public class Chrome360ErrorTests
    {
        [Fact]
        public void MissingHostOrTab_AndAClosedTab_AnswerThePluginsErrors()
        {
            // start false: no host runs, so the extension counts as not open.
            using (var b = new Browser360(false))
            {
                // No host: the extension is not open.
                Assert.Contains("RecordExtensionUnopen", b.Run("Acquire", new { value = "360 A", mode = "title" }));
                var op = InstanceManager.GetAbility<IGuiOperator_6_3_0>(Browser360.Plugin + ".GuiOperator");
                // The operator reports the same error by throwing an exception.
                var error = Assert.ThrowsAny<Exception>(() => op.GetElementFromSelectorAll(new GetElementFromSelectorParams { Selector = Chrome360Tests.Selector("360 A", "{\"type\":\"normal\",\"name\":\"li\",\"props\":[]}") }));
                Assert.Contains("RecordExtensionUnopen", error.Message);

                using (var host = b.StartHost())
                {
                    try
                    {
                        // A title no tab has answers get_tab_was_null.
                        Assert.Contains("get_tab_was_null", b.Run("Acquire", new { value = "No such page", mode = "title" }));
                        b.Run("Acquire", new { value = "360 A", mode = "title" });
                        // Close answers an empty string; the closed tab can then be neither read
                        // nor acquired.
                        Assert.Equal("", b.Run("Close"));
                        Assert.Contains("get_tab_was_null", b.Run("GetTitle"));
                        Assert.Contains("get_tab_was_null", b.Run("Acquire", new { value = "360 A", mode = "title" }));
                        // Tab B is the last tab left, so closing it ends the host.
                        b.Run("Acquire", new { value = "360 B", mode = "title" });
                        // The last tab closed ends the browser; then its host is gone too.
                        Assert.Equal("", b.Run("Close"));
                        Assert.True(host.WaitForExit(10000));
                        Assert.Contains("RecordExtensionUnopen", b.Run("Acquire", new { value = "360 B", mode = "title" }));
                    }
                    finally
                    {
                        // The host still runs only when an assertion failed before the last Close.
                        if (!host.HasExited) host.Kill();
                    }
                }
            }
        }

        [Fact]
        public void Create_StartsTheBrowserPathThatAppPathsNames()
        {
            // The stand-in's --install writes the App Paths key installing 360se leaves; Create hands
            // that path to kernel32's CreateProcess, which Mono does not have (followed through the code).
            using (var b = new Browser360(false))
            {
                // The host executable is named after HostName in HostBin.
                string exe = Path.Combine(BrowserHosts.HostBin, Browser360.HostName + ".exe");
                Assert.Equal(0, Install(exe, "--install"));
                try
                {
                    // With throwOnError true, a missing type fails the fact here.
                    var chrome360 = InstanceManager.GetAssembly("CYVARO.RPA.Plugin.Web360se").GetType("CYVARO.RPA.Plugin.Web360se.Chrome360", true);
                    // A static method with no parameters, so it is invoked with a null target and
                    // no arguments.
                    Assert.Equal(exe, (string)chrome360.GetMethod("Find360sePathInRegistry").Invoke(null, null));
                }
                finally
                {
                    // Uninstall runs in finally, so the registry key is removed even when an
                    // assertion fails.
                    Install(exe, "--uninstall");
                }
            }
        }

        /// <summary>
        /// Runs the executable under mono with one argument and waits; its output is not
        /// redirected.
        /// </summary>
        private static int Install(string exe, string arg)
        {
            using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {arg}") { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
