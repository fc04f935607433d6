/*
 * Runs the GUISogou package end to end against a SogouExplorer.exe process. A shared fixture
 * writes three HTML pages to a fresh temporary folder, starts the browser under mono with one tab
 * per page, waits for its first output line and then loads out/packages through a PluginLoader.
 * SogouTests reach the plugin in two ways: named actions through Loader.Run, and selector lookups
 * through the GuiOperator ability fetched from InstanceManager. All of these tests share one
 * browser, so most of them pick their tab first, either by Acquire or by the title in a selector.
 * SogouRunPluginTests spawn RunPlugin.exe instead and check what it prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The relay as the README starts it, the browser stand-in (mono SogouExplorer.exe with one tab per
    /// page) joined to it, and the packages loaded by the PluginLoader, so the GUISogou package's driver
    /// (SogouAction) and GuiOperator run as the loader creates them.
    /// </summary>
    public sealed class SogouBrowser : IDisposable
    {
        /// <summary>
        /// Climbs five folders up from the test output folder; every stubs, out/packages and
        /// examples path in these tests is built from it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        /// <summary>
        /// A GUID-named folder per instance, so the second SogouBrowser that the session test
        /// creates writes its own pages; Dispose deletes it.
        /// </summary>
        public readonly string Pages = Path.Combine(Path.GetTempPath(), "sogou-pages-" + Guid.NewGuid().ToString("N"));
        public readonly PluginLoader.PluginLoader Loader = new PluginLoader.PluginLoader();
        /// <summary>
        /// Field initializers run before the constructor body, so the relay exists before the
        /// browser is started and has to join it.
        /// </summary>
        private readonly RelayProcess relay = new RelayProcess();
        private readonly Process browser;

        public SogouBrowser()
        {
            Directory.CreateDirectory(Pages);
            // Tests check the link by #go and its href, then click it to reach next.html, whose
            // title Next and #p text they read.
            File.WriteAllText(Path.Combine(Pages, "start.html"), "<html><head><title>Start page</title></head><body><a id=\"go\" href=\"next.html\">Next page</a></body></html>");
            File.WriteAllText(Path.Combine(Pages, "next.html"), "<html><head><title>Next</title></head><body><p id=\"p\">Page two</p></body></html>");
            // Holds the table, text box, checkbox and select that the operator tests use; Shanghai
            // is preselected, which the select test reads before changing it.
            File.WriteAllText(Path.Combine(Pages, "shop.html"), "<html><head><title>搜狗 Shop</title></head><body><div id=\"main\">" +
                "<table id=\"goods\"><tr><th>Name</th><th>Price</th></tr><tr><td>Tea</td><td>12</td></tr><tr><td>Rice</td><td>5</td></tr></table>" +
                "<input id=\"q\" type=\"text\" value=\"old\"/><input id=\"agree\" type=\"checkbox\"/>" +
                "<select id=\"city\"><option value=\"bj\">Beijing</option><option value=\"sh\" selected>Shanghai</option></select></div></body></html>");
            // Both pages are passed as file URIs in the order start, shop; their titles are what
            // the tests match tabs on.
            var info = new ProcessStartInfo("mono", "SogouExplorer.exe " + string.Join(" ", new[] { "start", "shop" }.Select(p => new Uri(Path.Combine(Pages, p + ".html")).AbsoluteUri)))
            {
                WorkingDirectory = Path.Combine(Root, "stubs/SogouExplorer/bin/Debug/net48"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            browser = Process.Start(info);
            // Only the first stdout line is read; the rest of the output is never drained.
            var joined = browser.StandardOutput.ReadLineAsync(); // printed once it has joined the relay
            // Wait returns false after 30000 ms with no line, and the assertion then fails the
            // constructor before any packages load.
            Assert.True(joined.Wait(30000) && joined.Result.StartsWith("SogouExplorer: "), "the browser stand-in did not join the relay");
            Loader.Init(Path.Combine(Root, "out/packages"), "");
        }

        /// <summary>
        /// A null args becomes {}; the plugin's raw string reply is returned, and tests either
        /// parse it as JSON or compare it directly.
        /// </summary>
        public string Run(string action, object args = null) => Loader.Run("GUISogou", action, JsonConvert.SerializeObject(args ?? new { }));

        public void Dispose()
        {
            // The browser is killed before the relay is disposed and the pages are deleted; the 5
            // s wait keeps a stuck process from hanging teardown.
            if (!browser.HasExited) browser.Kill();
            browser.WaitForExit(5000);
            relay.Dispose();
            Directory.Delete(Pages, true);
        }
    }

    /// <summary>The Sogou plugin's jobs against the browser stand-in, through the relay.</summary>
    public class SogouTests : IClassFixture<SogouBrowser>
    {
        private readonly SogouBrowser sogou;

        public SogouTests(SogouBrowser sogou)
        {
            this.sogou = sogou;
        }

        /// <summary>
        /// Three levels: a tab whose title must equal the given one, an element of the given tag,
        /// and a Sogou level carrying the CSS selector. For example, ("Start page", "a", "#go")
        /// targets the link on start.html.
        /// </summary>
        private static string Selector(string title, string tag, string css) => new JArray(
            new JObject { ["type"] = "normal", ["name"] = "tab", ["props"] = new JArray(new JObject { ["name"] = "title", ["value"] = title, ["pattern"] = "equal", ["accurate"] = "true" }) },
            new JObject { ["type"] = "normal", ["name"] = tag, ["props"] = new JArray() },
            new JObject { ["type"] = "common", ["name"] = "Sogou", ["props"] = new JArray(new JObject { ["name"] = "version", ["value"] = "1.0" }, new JObject { ["name"] = "cssSelector", ["value"] = css }) }).ToString();

        /// <summary>
        /// Looked up on every use by the name GUISogou.GuiOperator; it is reachable only after the
        /// fixture has loaded the packages.
        /// </summary>
        private static IGuiOperator_6_3_0 Operator => InstanceManager.GetAbility<IGuiOperator_6_3_0>("GUISogou.GuiOperator");

        /// <summary>
        /// Every lookup sets isMove to true; a selector that matches nothing throws RPAException,
        /// as the #nothing case checks.
        /// </summary>
        private static IGuiNode Find(string title, string tag, string css) =>
            Operator.GetElementFromSelector(new GetElementFromSelectorParams { Selector = Selector(title, tag, css), isMove = true });

        [Fact]
        public void Driver_AttachesByTitleExactlyOrByPattern_AndReadsUrlDocumentAndLoadState()
        {
            // The same tab is found both by the value ^Start and by its exact title; each Acquire
            // reply is a JSON object with a title field.
            Assert.Equal("Start page", JObject.Parse(sogou.Run("Acquire", new { value = "^Start", mode = "title" }))["title"].ToString());
            Assert.Equal("Start page", JObject.Parse(sogou.Run("Acquire", new { value = "Start page", mode = "title" }))["title"].ToString());
            // GetUrl, GetDocument and IsLoaded act on the tab the last Acquire chose.
            Assert.EndsWith("/start.html", sogou.Run("GetUrl"));
            Assert.Contains("<a id=\"go\" href=\"next.html\">Next page</a>", sogou.Run("GetDocument"));
            Assert.Equal("true", sogou.Run("IsLoaded"));
        }

        [Fact]
        public void Driver_TakesTheIndexthMatchingTab_AndMatchesOnlyTheFieldTheModeNames()
        {
            // Reuses the ChromeTests scenario with this browser's two titles, the start page URI
            // and the error name the plugin reports.
            ChromeTests.AcquireByIndexAndMode(sogou.Run, "搜狗 Shop", "Start page", new Uri(Path.Combine(sogou.Pages, "start.html")).AbsoluteUri, "TabNotFound");
        }

        [Fact]
        public void BrowserAction_PicksTheSogouDriverByBrowserType_AndTheNextActivityWorksOnTheTabAcquireActivated()
        {
            // Each activity gets its driver from BrowserAction, which activates the browser's current tab first.
            Func<Plugin.WebBrowser.BrowserAction> driver = () => Plugin.WebBrowser.BrowserAction.GetActionBase(new WebBrowser.Common.BrowserParams { browserType = "uielesogoubrowser" });
            // Acquire takes value, mode, index 1 and a browser type. A fresh driver is built for
            // each call, so GetTitle depends on the tab the previous call left active.
            Assert.Equal("搜狗 Shop", JObject.Parse(driver().Acquire("搜狗 Shop", "title", 1, "UIEleSogouBrowser"))["title"].ToString());
            Assert.Equal("搜狗 Shop", driver().GetTitle());
            // Switching to Start page and then reading the URL through a new driver checks that
            // the activation carries over.
            driver().Acquire("Start page", "title", 1, "UIEleSogouBrowser");
            Assert.EndsWith("/start.html", driver().GetUrl());
        }

        [Fact]
        public void Driver_SetsReadsAndRemovesCookies_ScrollsAndRunsScriptThatStateAnswers()
        {
            // Cookies, scrolling and script all act on the current tab, so the tab is fixed first.
            sogou.Run("Acquire", new { value = "Start page", mode = "title" });
            // The cookie travels as a JSON string inside value. GetCookies answers a JSON array,
            // and Single throws unless it holds exactly one cookie.
            sogou.Run("SetCookie", new { url = "http://shop.example/", value = "{\"name\":\"sid\",\"value\":\"42\"}" });
            var cookie = JArray.Parse(sogou.Run("GetCookies", new { url = "http://shop.example/" })).Single();
            Assert.Equal("sid=42", cookie["name"] + "=" + cookie["value"]);
            // After removal the same URL must answer an empty array.
            sogou.Run("RemoveCookie", new { url = "http://shop.example/", name = "sid" });
            Assert.Empty(JArray.Parse(sogou.Run("GetCookies", new { url = "http://shop.example/" })));

            // Scroll takes its offsets as a JSON string; GetScroll must give back scrollTop 120.
            sogou.Run("Scroll", new { value = "{\"scrollTop\":120,\"scrollLeft\":0}" });
            Assert.Equal("120", JObject.Parse(sogou.Run("GetScroll"))["scrollTop"].ToString());

            // Empty title and url leave the script on the current tab. The params "5,abc" become a
            // and b, giving "Start page" + "-5" + "-abc".
            Assert.Equal("Start page-5-abc", sogou.Run("Executejs", new { title = "", url = "", scriptCode = "function(a,b){return document.title + '-' + a + '-' + b}", @params = "5,abc" }));
        }

        [Fact]
        public void Operator_FindsElementsBySelector_ReadsThemAndActsOnThem()
        {
            var link = Find("Start page", "a", "#go");
            // GetText gives the link's text, while GetElementAttribute gives the raw href as
            // written, not a resolved URL.
            Assert.Equal("Next page", link.GetText());
            Assert.Equal("next.html", link.GetElementAttribute("href"));

            var input = Find("搜狗 Shop", "input", "#q");
            // The typed text is read back from the value attribute, replacing "old".
            input.SetText("green tea", 0, false);
            Assert.Equal("green tea", input.GetElementAttribute("value"));
            var box = Find("搜狗 Shop", "input", "#agree");
            box.SetElementCheck(1);
            // The check state comes back as the string "True".
            Assert.Equal("True", box.GetElementCheck());
            var city = Find("搜狗 Shop", "select", "#city");
            // GetElementSelect(1) gives the text of the selected option, here the preselected
            // Shanghai.
            Assert.Equal("Shanghai", city.GetElementSelect(1));
            // "Bei" is only part of an option's text, yet it selects Beijing, not the option whose
            // value is bj.
            city.SetElementSelect(1, "Bei");
            Assert.Equal("Beijing", city.GetElementSelect(1));
            // One value that matches one option selects it.
            city.SetElementMultipleSelect(1, "[\"Shang\"]");
            Assert.Equal("Shanghai", city.GetElementSelect(1));

            Assert.ThrowsAny<RPAException>(() => Find("搜狗 Shop", "p", "#nothing"));

            // The link is looked up again right before the click, on the Start page tab.
            link = Find("Start page", "a", "#go");
            link.MouseClick(0, 0, new UiElementClickParams());
            // After the click the tab's title is Next, so the paragraph has to be found by that
            // title.
            Assert.Equal("Page two", Find("Next", "p", "#p").GetText());
            sogou.Run("Acquire", new { value = "Next", mode = "title" });
            // Going back restores start.html, so later tests that share the fixture still find a
            // tab titled Start page.
            sogou.Run("GoBack");
        }

        [Fact]
        public void Operator_CollectsAColumnBySelectorAndATable()
        {
            // Selects the shop tab, then table > tr > td with nth-child 2, which is the Price
            // column. The header row uses th cells, so only 12 and 5 match.
            var column = JsonConvert.DeserializeObject<List<SelectorProps>>(
                "[{\"Type\":\"normal\",\"Name\":\"tab\",\"Props\":[{\"Name\":\"title\",\"Value\":\"搜狗 Shop\",\"Pattern\":\"equal\",\"Accurate\":\"true\"}]}," +
                "{\"Name\":\"table\",\"Props\":[]},{\"Name\":\"tr\",\"Props\":[]},{\"Name\":\"td\",\"Props\":[{\"Name\":\"nth-child\",\"Value\":\"2\",\"Pattern\":\"equal\",\"Accurate\":\"true\"}]}]");
            // Returns one list of values per entry in SelectorDataList; here there is a single
            // entry reading each cell's text.
            var data = Operator.CollectDataBySelector(new ParamCollectDataBySelectorModel
            {
                SelectorDataList = new List<CollectData_SelectorData> { new CollectData_SelectorData { Selector = column, CollectAttrName = "text" } },
            });
            Assert.Equal(new[] { "12", "5" }, data.Single());

            // GetTableData("") gives a JSON array of rows, and the th header row counts as the
            // first row.
            Assert.Equal(new[] { new[] { "Name", "Price" }, new[] { "Tea", "12" }, new[] { "Rice", "5" } },
                JsonConvert.DeserializeObject<string[][]>(Find("搜狗 Shop", "table", "#goods").GetTableData("")));
        }
    }

    /// <summary>The plugin through the plugin process, as a user runs it with RunPlugin.</summary>
    public class SogouRunPluginTests : IClassFixture<XServer>
    {
        /// <summary>RunPlugin with the process provider: the request given, or (with none) a session of
        /// the lines given on standard input; gives what it printed.</summary>
        private static string RunPlugin(string request, params string[] session)
        {
            // The request is appended unquoted, so callers quote it themselves, as the no-relay
            // test does with escaped inner quotes.
            var info = new ProcessStartInfo("mono", $"RunPlugin.exe process \"{Path.Combine(SogouBrowser.Root, "out/packages")}\" {request}")
            {
                WorkingDirectory = Path.Combine(SogouBrowser.Root, "examples/RunPlugin/bin/Debug/net48"),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Makes Mono ignore differences in case and path separators in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Both output streams are read asynchronously before stdin is written, so a full
                // pipe cannot block the child; stderr is discarded.
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                foreach (var line in session) process.StandardInput.WriteLine(line);
                // Closing stdin ends the session once every line has been sent.
                process.StandardInput.Close();
                // After 120 s the child is killed, and whatever it printed by then is returned.
                if (!process.WaitForExit(120000)) process.Kill();
                return output.Result;
            }
        }

        [Fact]
        public void WithTheRelayNotRunning_AttachingAnswersThePluginsOwnError()
        {
            // Waits until no relay is running, so the plugin has nothing to attach to.
            RelayProcess.WaitUntilNoRelay();
            string result = RunPlugin("GUISogou Acquire \"{\\\"value\\\":\\\"Start page\\\",\\\"mode\\\":\\\"title\\\"}\"");
            // A failed request prints Code 1 together with the plugin's own error names.
            Assert.Contains("{\"Code\":1,\"Message\":\"Library: TabNotFound, 0: SogouPluginNotLoaded\"", result);
        }

        [Fact]
        public void ASessionThroughThePluginProcess_AttachesNavigatesGoesBackAndClosesTheTab()
        {
            // A private browser instance, so this session's tabs and its Close do not touch the
            // shared fixture.
            using (var browser = new SogouBrowser())
            {
                string next = new Uri(Path.Combine(browser.Pages, "next.html")).AbsoluteUri;
                var lines = RunPlugin("",
                    "GUISogou Acquire {\"value\":\"Start page\",\"mode\":\"title\"}",
                    "GUISogou Navigate {\"url\":\"" + next + "\"}",
                    "GUISogou GetTitle",
                    "GUISogou GoBack",
                    "GUISogou GetTitle",
                    "GUISogou Close",
                    "GUISogou GetTitle").Split('\n').Select(l => l.Trim()).ToList();

                // Pretty-printed replies put each field on its own line. Each later IndexOf starts
                // after the previous match, so the three indices must rise in order.
                int acquired = lines.IndexOf("\"title\": \"Start page\",");
                int navigated = lines.IndexOf("Next", acquired + 1);
                int back = lines.IndexOf("Start page", navigated + 1);
                // On failure the message dumps every trimmed line.
                Assert.True(acquired >= 0 && navigated > acquired && back > navigated, string.Join("\n", lines));
                // After Close, a later line must report Code 1 with TabNotFound.
                Assert.Contains(lines.Skip(back + 1), l => l.StartsWith("{\"Code\":1,") && l.Contains("TabNotFound"));
            }
        }
    }
}
