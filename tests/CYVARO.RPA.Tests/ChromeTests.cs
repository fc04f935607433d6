/*
 * Integration tests that drive the GUIChrome plugin package through a PluginLoader, against a
 * browser host process and an AppXSVC process, both launched under Mono. ChromeHost writes three
 * HTML pages into a fresh temp folder and copies the package beside them. It then installs the
 * services key, starts AppXSVC, starts the browser host on pages A and B, and only then
 * initialises the loader. Each test sends an action name and JSON arguments through Run and checks
 * the string answer. ChromeTests share one ChromeHost, so the tab state one test leaves is what
 * the next one finds, and several tests navigate back to restore it. ChromeErrorTests builds its
 * own processes and registry folder to check the answers given when a piece is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.WebBrowser;
using CYVARO.RPA.WebBrowser.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The Chrome plugin (009) as the loader loads its package (out/packages/GUIChrome), against the
    /// browser stand-in started under Chrome's host name and the AppXSVC stand-in its environment check
    /// asks for (stubs/AppXSVC, with the services key it installs).
    /// </summary>
    public class ChromeHost : IDisposable
    {
        /// <summary>
        /// The browser host's launcher name;
        /// PipeConnection_DropsTheLateReplyOfATimedOutSend_AndAnswersTheNextSendWithItsOwn also
        /// builds the host's raw pipe name from it, as this name, "_" and the process id.
        /// </summary>
        public const string HostName = "CYVARO.RPA.NativeMessagingHostChrome";
        public static readonly string AppXBin = Path.Combine(BrowserHosts.Root, "stubs/AppXSVC/bin/Debug/net48");
        /// <summary>
        /// A GUID in "N" form makes the folder unique for each instance, so a fixture and an error
        /// test never share pages. Everything written here, including the package copy and the
        /// screenshots, is removed in Dispose.
        /// </summary>
        public readonly string Pages = Path.Combine(Path.GetTempPath(), "cyvaro_chrome_" + Guid.NewGuid().ToString("N"));
        public readonly CYVARO.RPA.PluginLoader.PluginLoader Loader = new CYVARO.RPA.PluginLoader.PluginLoader();
        /// <summary>
        /// Order matters: AppXSVC comes first and the browser host second, because Browser reads
        /// index 1. The list is filled only when start is true.
        /// </summary>
        private readonly List<Process> started = new List<Process>();

        /// <summary>
        /// The constructor xUnit uses for the class fixture: it starts both processes.
        /// </summary>
        public ChromeHost() : this(true)
        {
        }

        /// <summary>
        /// With start false, only the pages and the package copy are made. The error tests then
        /// start the processes themselves, one at a time, to see each missing piece's answer.
        /// </summary>
        internal ChromeHost(bool start)
        {
            Directory.CreateDirectory(Pages);
            // Page A holds every element the selector tests look for: the link to B, a text input
            // valued "x", a checkbox, a select whose options have the values "a" and "b", and a
            // list of three items.
            File.WriteAllText(Path.Combine(Pages, "a.html"), "<html><head><title>Page A</title></head><body><div id=\"main\"><h1>Hello A</h1><a id=\"link\" href=\"b.html\">to B</a>"
                + "<input id=\"name\" type=\"text\" value=\"x\"><input id=\"ok\" type=\"checkbox\"><select id=\"fruit\"><option value=\"a\">apple</option><option value=\"b\">banana</option></select>"
                + "<ul class=\"list\"><li>one</li><li>two</li><li>three</li></ul></div></body></html>");
            File.WriteAllText(Path.Combine(Pages, "b.html"), "<html><head><title>Page B</title></head><body><p id=\"p\">This is B</p></body></html>");
            // Long is made of 120 paragraphs so it is taller than the viewport, which the scroll
            // and full-page screenshot tests need.
            File.WriteAllText(Path.Combine(Pages, "long.html"), "<html><head><title>Page Long</title></head><body>"
                + string.Concat(Enumerable.Range(1, 120).Select(i => "<p>line " + i + "</p>")) + "</body></html>");
            // The package is copied into a packages folder of the instance's own, so the loader is
            // pointed at a folder that holds only this package. The copy overwrites, so a rerun in
            // the same folder does not fail.
            string packages = Path.Combine(Pages, "packages"), package = Path.Combine(packages, "GUIChrome");
            Directory.CreateDirectory(package);
            foreach (var file in Directory.GetFiles(Path.Combine(BrowserHosts.Root, "out/packages/GUIChrome")))
                File.Copy(file, Path.Combine(package, Path.GetFileName(file)), true);
            if (start)
            {
                // The services key is installed before AppXSVC starts, and both exist before the
                // host, because the plugin's environment check asks for both.
                Service();
                started.Add(Start(AppXBin, "AppXSVC"));
                // The host opens a tab for each URL given, which gives the tabs titled Page A and
                // Page B that the tests acquire.
                started.Add(Start(BrowserHosts.HostBin, HostName, Url("a.html"), Url("b.html")));
            }
            // Init runs only after the processes print their ready lines, so the first action
            // finds them running.
            Loader.Init(packages, AppDomain.CurrentDomain.BaseDirectory);
        }

        public string Url(string page) => new Uri(Path.Combine(Pages, page)).AbsoluteUri;

        /// <summary>The browser stand-in's process (its raw pipe is the host's name, "_" and this id).</summary>
        public Process Browser => started[1];

        /// <summary>
        /// A null argument is sent as "{}"; otherwise the anonymous object is serialised, e.g. new
        /// { value = "Page B", mode = "title" } becomes {"value":"Page B","mode":"title"}. Failures
        /// come back as text naming the error, which is why tests check with Contains.
        /// </summary>
        public string Run(string action, object json = null) => Loader.Run("GUIChrome", action, json == null ? "{}" : JsonConvert.SerializeObject(json));

        /// <summary>Installs the AppXSvc services key, as the stand-in's --install does (into the registry
        /// folder given, else the machine's; it stays, as on a machine that has the service).</summary>
        public static void Service(string registry = null)
        {
            // MONO_REGISTRY_PATH points Mono's registry at the given folder, so the install goes
            // there instead of into the machine's registry. The call waits for the installer to
            // exit, so the key exists when Service returns.
            var info = new ProcessStartInfo("mono", "AppXSVC.exe --install") { WorkingDirectory = AppXBin, UseShellExecute = false };
            if (registry != null)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var p = Process.Start(info))
                p.WaitForExit();
        }

        /// <summary>A stand-in under its process name (its Mono launcher), once it prints its first line.</summary>
        public static Process Start(string bin, string name, params string[] args)
        {
            var info = new ProcessStartInfo(Path.Combine(bin, name), name + ".exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = bin, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
            };
            // MONO_IOMAP=all has Mono map file paths case-insensitively and accept backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(info);
            var ready = new ManualResetEvent(false);
            // The process counts as ready on its first output line that begins with its own name;
            // until then the caller is blocked.
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith(name)) ready.Set(); };
            // Standard error is read and discarded, so the child never blocks writing to a full
            // error pipe.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // After 30 seconds without a ready line, the process is killed and the start fails
            // with a TimeoutException.
            if (!ready.WaitOne(30000))
            {
                process.Kill();
                throw new TimeoutException(name + " did not start");
            }
            return process;
        }

        public static void Stop(Process process)
        {
            // A process gets 100 ms to end by itself before it is killed; a process that has
            // already exited skips both steps and is just disposed.
            if (!process.HasExited && !process.WaitForExit(100)) process.Kill();
            process.WaitForExit(5000);
            process.Dispose();
        }

        public void Dispose()
        {
            // CloseAll may fail once the host has already gone, as it has in the error tests; that
            // must not stop the processes from being stopped or the folder from being deleted.
            try { Run("CloseAll"); } catch (Exception) { }
            started.ForEach(Stop);
            Directory.Delete(Pages, true);
        }
    }

    /// <summary>
    /// xUnit builds one ChromeHost for all of these tests and disposes it after the last one. Tab
    /// state therefore carries over between tests.
    /// </summary>
    public class ChromeTests : IClassFixture<ChromeHost>
    {
        private readonly ChromeHost c;

        public ChromeTests(ChromeHost host)
        {
            c = host;
        }

        private static JObject Json(string text) => JObject.Parse(text);

        /// <summary>
        /// Builds a version 1.0 selector: a tab step matching the title exactly, then the caller's
        /// steps, then the common WebBrowser step. For example, Selector("Page A", h1 step) gives
        /// three steps: tab, h1, WebBrowser.
        /// </summary>
        private static string Selector(string tab, string steps) =>
            "[{\"type\":\"normal\",\"name\":\"tab\",\"props\":[{\"name\":\"title\",\"value\":\"" + tab + "\",\"pattern\":\"equal\"}]}," + steps
            + ",{\"type\":\"common\",\"name\":\"WebBrowser\",\"props\":[{\"name\":\"version\",\"value\":\"1.0\"}]}]";

        [Fact]
        public void Acquire_FindsATabByTitleOrUrl_ActivatesIt_AndActiveKeepsIt()
        {
            // Acquire answers the tab as JSON, with the title and the active flag; acquiring a tab
            // makes it active.
            var byTitle = Json(c.Run("Acquire", new { value = "Page B", mode = "title" }));
            Assert.Equal("Page B", (string)byTitle["title"]);
            Assert.True((bool)byTitle["active"]);
            var byUrl = Json(c.Run("Acquire", new { value = c.Url("a.html"), mode = "url" }));
            Assert.Equal("Page A", (string)byUrl["title"]);
            // Active answers an empty string on success. Later reads such as GetTitle then work on
            // the tab acquired last.
            Assert.Equal("", c.Run("Active"));
            Assert.Equal("Page A", c.Run("GetTitle"));
            Assert.Equal("true", c.Run("IsExistTab"));
        }

        [Fact]
        public void Acquire_TakesTheIndexthMatchingTab_AndMatchesOnlyTheFieldTheModeNames()
        {
            // Runs the shared Acquire checks through this package's loader, with the error name
            // this plugin gives when no tab matches.
            AcquireByIndexAndMode(c.Run, "Page A", "Page B", c.Url("b.html"), "NotOpenWebPageType");
        }

        /// <summary>Acquire on a browser driver (run: action and arguments to the answer): the tab titled
        /// keptTitle goes to sharedUrl, so two tabs show sharedTitle; index 2 takes the other one, a value
        /// of the field the mode does not name finds no tab (noTab), and the kept tab goes back (the active
        /// tab comes first).</summary>
        internal static void AcquireByIndexAndMode(Func<string, object, string> run, string keptTitle, string sharedTitle, string sharedUrl, string noTab)
        {
            // The routine works as follows: the kept tab is acquired and navigated to sharedUrl,
            // so two tabs now show sharedTitle. Index 1 and index 2 must then give different ids.
            int kept = (int)Json(run("Acquire", new { value = keptTitle, mode = "title" }))["id"];
            run("Navigate", new { url = sharedUrl });
            int first = (int)Json(run("Acquire", new { value = sharedTitle, mode = "title", index = 1 }))["id"];
            int second = (int)Json(run("Acquire", new { value = sharedTitle, mode = "title", index = 2 }))["id"];
            Assert.NotEqual(first, second);

            // The mode decides which field is matched: a URL used as a title, and a title used as
            // a URL, both find no tab.
            Assert.Contains(noTab, run("Acquire", new { value = sharedUrl, mode = "title" }));
            Assert.Contains(noTab, run("Acquire", new { value = sharedTitle, mode = "url" }));

            // Without an index, the active tab comes first, so this finds the tab acquired last.
            // If that is not the kept tab, index 2 takes the kept one, and GoBack returns it to
            // keptTitle's page.
            if ((int)Json(run("Acquire", new { value = sharedTitle, mode = "title" }))["id"] != kept)
                run("Acquire", new { value = sharedTitle, mode = "title", index = 2 });
            run("GoBack", null);
        }

        [Fact]
        public void Navigation_MovesThroughTheTabsHistory_AndReadsTitleUrlDetailAndDocument()
        {
            c.Run("Acquire", new { value = "Page B", mode = "title" });
            // Navigate answers the tab as JSON once the new page is in, so its title is already
            // the new page's.
            Assert.Equal("Page Long", (string)Json(c.Run("Navigate", new { url = c.Url("long.html") }))["title"]);
            Assert.Equal(c.Url("long.html"), c.Run("GetUrl"));
            c.Run("GoBack");
            Assert.Equal("Page B", c.Run("GetTitle"));
            c.Run("GoForward");
            // GetTabDetail reads the single field named by value.
            Assert.Equal("Page Long", c.Run("GetTabDetail", new { value = "title" }));
            // ReLoad and Stop answer an empty string on success, and Wait answers "true" once
            // loading finishes within its timeout.
            Assert.Equal("", c.Run("ReLoad"));
            Assert.Equal("", c.Run("Stop"));
            Assert.Equal("true", c.Run("Wait", new { timeout = 2000 }));
            Assert.Equal("true", c.Run("IsLoaded"));
            // GetDocument returns the whole HTML, down to the 120th paragraph.
            Assert.Contains("<p>line 120</p>", c.Run("GetDocument"));
            // Leaves the tab on Page B again for the tests that follow.
            c.Run("GoBack");
        }

        [Fact]
        public void CookiesScrollAndScripts_AreAnsweredFromTheTabsState()
        {
            c.Run("Acquire", new { value = "Page B", mode = "title" });
            // The cookie is given as a JSON string. GetCookies answers an array, and Single checks
            // that exactly one cookie was set.
            c.Run("SetCookie", new { url = "http://shop.test/", value = "{\"name\":\"sid\",\"value\":\"42\"}" });
            Assert.Equal("42", (string)JArray.Parse(c.Run("GetCookies", new { url = "http://shop.test/" })).Single()["value"]);
            c.Run("RemoveCookie", new { url = "http://shop.test/", name = "sid" });
            Assert.Empty(JArray.Parse(c.Run("GetCookies", new { url = "http://shop.test/" })));

            c.Run("Navigate", new { url = c.Url("long.html") });
            // topValue scrolls down, downValue across, each by its own direction.
            c.Run("Scroll", new { value = "{\"topValue\":300,\"downValue\":20}" });
            // GetScroll answers the same two fields that Scroll was given.
            var scroll = Json(c.Run("GetScroll"));
            Assert.Equal(300, (int)scroll["topValue"]);
            Assert.Equal(20, (int)scroll["downValue"]);

            // The params string is passed as the function's argument, so the answer is the title
            // followed by "-7". Empty title and url fall on the acquired tab.
            Assert.Equal("Page Long-7", c.Run("Executejs", new { title = "", url = "", scriptCode = "function(a){return document.title + a}", @params = "-7" }));
            Assert.Equal("Page Long", c.Run("Executejs", new { title = "", url = "", scriptCode = "function(){return document.title}", @params = "" }));
            // A selector of the current form (version 1.0) and one of the older flat form.
            Assert.Equal("Hello A!", c.Run("ElementExecutejs", new { selector = Selector("Page A", "{\"type\":\"normal\",\"name\":\"h1\",\"props\":[]}"), scriptCode = "function(s){return element.innerText + s}", @params = "[\"!\"]" }));
            Assert.Equal("b.html", c.Run("ElementExecutejs", new { selector = "[{\"title\":\"Page A\",\"tagName\":\"a\",\"id\":\"link\"}]", scriptCode = "function(){return element.href}", @params = "" }));
            // The selector scripts ran on the Page A tab. The tab left on Page Long is acquired
            // again so that GoBack returns it to Page B.
            c.Run("Acquire", new { value = "Page Long", mode = "title" });
            c.Run("GoBack");
        }

        [Fact]
        public void CaptureScreenshot_SavesTheViewport_AndTheFullPageMergedFromItsStrips()
        {
            c.Run("Acquire", new { value = "Page B", mode = "title" });
            c.Run("Navigate", new { url = c.Url("long.html") });
            string viewport = Path.Combine(c.Pages, "viewport.png"), full = Path.Combine(c.Pages, "full.png");
            // cutRange 0 saves the viewport and cutRange 1 the full page; both answer an empty
            // string on success.
            Assert.Equal("", c.Run("CaptureScreenshot", new { saveToClp = false, cutRange = 0, savePath = viewport, cover = true, height = 0 }));
            Assert.Equal("", c.Run("CaptureScreenshot", new { saveToClp = false, cutRange = 1, savePath = full, cover = true, height = 0 }));
            using (var image = new Bitmap(viewport))
                Assert.Equal(new Size(1000, 700), image.Size);
            using (var image = new Bitmap(full))
            {
                // 120 lines of 20 px: three strips of 1000, 1000 and 400 px, the last line in the last strip.
                Assert.Equal(new Size(1000, 2400), image.Size);
                Assert.Contains(Enumerable.Range(2380, 20).SelectMany(y => Enumerable.Range(10, 60).Select(x => image.GetPixel(x, y))), p => p.R < 128);
            }
            // An existing file is kept unless cover is set; another range is the driver's error.
            File.WriteAllText(full, "kept");
            c.Run("CaptureScreenshot", new { saveToClp = false, cutRange = 1, savePath = full, cover = false, height = 0 });
            Assert.Equal("kept", File.ReadAllText(full));
            // cutRange 2 is outside the two ranges and answers EnumNotExistsType.
            Assert.Contains("EnumNotExistsType", c.Run("CaptureScreenshot", new { saveToClp = false, cutRange = 2, savePath = full, cover = true, height = 0 }));
            // Returns the tab to Page B.
            c.Run("GoBack");
        }

        [Fact]
        public void MergeImages_ScalesEachStripByTheRatio_AndCutsTheLastToTheHeightLeft()
        {
            // The driver is created by reflection from the assembly the fixture's loader has
            // loaded; MergeImages is then called on it directly.
            var driver = Activator.CreateInstance(InstanceManager.GetAssembly("CYVARO.RPA.Plugin.Chrome").GetType("CYVARO.RPA.Plugin.Chrome.ChromeAction", true));
            // Strip returns a solid-colour PNG that is 150 pixels wide and h pixels high.
            byte[] Strip(int h, Color color)
            {
                using (var bitmap = new Bitmap(150, h))
                using (var g = Graphics.FromImage(bitmap))
                using (var stream = new MemoryStream())
                {
                    g.Clear(color);
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    return stream.ToArray();
                }
            }
            // 100 x 150 CSS pixels in strips of 100 at ratio 1.5: 150 x 225, the second strip 75 high.
            using (var merged = (Bitmap)driver.GetType().GetMethod("MergeImages").Invoke(driver, new object[] { new[] { Strip(150, Color.Red), Strip(75, Color.Blue) }, 100, 150, 100, 1.5m }))
            {
                // The red strip fills rows 0 to 149 and the blue one starts at row 150, so the two
                // pixels on either side of that border check the join.
                Assert.Equal(new Size(150, 225), merged.Size);
                Assert.Equal(Color.Red.ToArgb(), merged.GetPixel(75, 149).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), merged.GetPixel(75, 150).ToArgb());
            }
        }

        [Fact]
        public void GuiOperator_FindsElementsBySelector_ReadsAndActsOnThem_BuildsTheirSelectors_AndCollectsData()
        {
            // The operator ability is taken from the loaded GUIChrome package by its registered
            // name.
            var op = InstanceManager.GetAbility<IGuiOperator_6_3_0>("GUIChrome.GuiOperator");
            // The operator takes the older flat form: the first step names the tab by title.
            var link = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = "[{\"title\":\"Page A\",\"tagName\":\"a\",\"id\":\"link\"}]" });
            Assert.Equal("to B", link.GetText());
            Assert.Equal("b.html", link.GetElementAttribute("href"));

            var box = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = "[{\"title\":\"Page A\",\"tagName\":\"input\",\"id\":\"ok\"}]" });
            // Checking with 1 is read back as "True".
            box.SetElementCheck(1);
            Assert.Equal("True", box.GetElementCheck());
            var select = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = "[{\"title\":\"Page A\",\"tagName\":\"select\",\"id\":\"fruit\"}]" });
            // The option reads by mode ask for the code's own hidden keys "4" and "98", which the stand-in
            // answers as any property it does not know (null): nothing to match by text, no selection read.
            Assert.ThrowsAny<Exception>(() => select.SetElementSelect(1, "banana"));
            Assert.Equal("", select.GetElementSelect(2));
            // Mode 0 with "1" takes the option at index 1, counted from 0, which is banana with
            // the value "b". GetElementSelectEx with selectType 2 then reads the selected values
            // as a JSON array.
            select.SetElementSelect(0, "1");
            Assert.Equal("b", (string)JArray.Parse(((IGuiNode_GetElementSelectExtension)select).GetElementSelectEx("{\"selectMode\":0,\"selectType\":2}")).Single());
            var input = op.GetElementFromSelector(new GetElementFromSelectorParams { Selector = "[{\"title\":\"Page A\",\"tagName\":\"input\",\"id\":\"name\"}]" });
            // The text replaces the input's starting value "x".
            input.SetText("typed", 0, false);
            Assert.Equal("typed", input.GetText());

            // Each element's own selector, under the caller's tab step, finds it again.
            string items = "[{\"title\":\"Page A\",\"tagName\":\"ul\"},{\"tagName\":\"li\"}]";
            // Each of the three items found is itself a selector, given as a JSON string whose
            // last step is named "li".
            var found = JArray.Parse(op.GetElementFromSelectorAll(new GetElementFromSelectorParams { Selector = items }));
            Assert.Equal(3, found.Count);
            Assert.Equal("li", (string)JArray.Parse((string)found[1]).Last["name"]);
            string steps = Selector("Page A", "{\"type\":\"normal\",\"name\":\"ul\",\"props\":[]},{\"type\":\"normal\",\"name\":\"li\",\"props\":[]}");
            // ExtractSelectors turns the version 1.0 selector into SelectorProps steps. The first
            // step, the tab, is the parent the rows share.
            var column = JsonConvert.DeserializeObject<List<SelectorProps>>(CYVARO.RPA.WinAutomation.CommonUtility.ExtractViewData.ExtractSelectors(steps));
            var rows = op.CollectDataBySelector(new ParamCollectDataBySelectorModel
            {
                SameParentsProps = column.Take(1).ToList(),
                SelectorDataList = new List<CollectData_SelectorData> { new CollectData_SelectorData { Selector = column, CollectAttrName = "" } },
            });
            // An empty CollectAttrName collects each item's text, giving one row per list item.
            Assert.Equal(new[] { "one", "two", "three" }, rows.Select(r => r.Single()));
        }

        [Fact]
        public void BrowserAction_PicksTheChromeDriverByBrowserType_AndWorksOnTheActiveTab()
        {
            c.Run("Acquire", new { value = "Page A", mode = "title" });
            // The driver is chosen by the browserType string and works on the tab acquired just
            // before.
            var action = BrowserAction.GetActionBase(new BrowserParams { browserType = "ChromeBrowser" });
            Assert.NotNull(action);
            Assert.Equal("Page A", action.GetTitle());
            Assert.Equal("Page B", (string)Json(action.Navigate(c.Url("b.html")))["title"]);
            // GoBack leaves the tab on Page A, which GetUrl confirms.
            action.GoBack();
            Assert.Equal(c.Url("a.html"), action.GetUrl());
        }

        [Fact]
        public void DownloadUrl_CopiesTheBrowsersDownload_ToTheGivenPath()
        {
            c.Run("Acquire", new { value = "Page A", mode = "title" });
            string target = Path.Combine(c.Pages, "saved.html");
            // A non-empty answer means success here; the saved file must hold B's text.
            Assert.NotEqual("", c.Run("DownloadUrl", new { downLoadUrl = c.Url("b.html"), saveFile = target, timeout = 5000 }));
            Assert.Contains("This is B", File.ReadAllText(target));
        }

        [Fact]
        public void PipeConnection_DropsTheLateReplyOfATimedOutSend_AndAnswersTheNextSendWithItsOwn()
        {
            // The raw pipe the plugin falls back to when the plugin service does not answer.
            var type = InstanceManager.GetAssembly("CYVARO.RPA.Plugin.Chrome").GetType("Transport.PipeBrowserConnection", true);
            // The connection's constructor is not public, so it is reached with NonPublic binding
            // flags and given the host's pipe name, HostName, "_" and the process id.
            var pipe = (IBrowserConnection)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { ChromeHost.HostName + "_" + c.Browser.Id }, null);
            pipe.Start();
            try
            {
                Assert.True(pipe.IsConnected);
                // A picture of the tab takes the stand-in longer than 1 ms: that Send times out and its reply comes later.
                Assert.Null(pipe.Send("tabs.captureVisibleTab", new JObject { { "tabId", 1 }, { "format", "png" } }, 1));
                // The next Send gets "pong", not the late screenshot reply, so replies are matched
                // to their own request.
                Assert.Equal("pong", (string)pipe.Send("ping", new JObject(), 5000).Result.Content);
                // A tabs.get for id 2 answers tab 2, which checks the matching again with a reply
                // that has content.
                Assert.Equal(2, (int)pipe.Send("tabs.get", new JObject { { "tabId", 2 } }, 5000).Result.Content["id"]);
            }
            finally
            {
                // The pipe is stopped even when an assertion fails.
                pipe.Stop();
            }
        }

        /// <summary>A RunPlugin session through the plugin process: one request a line; its output lines.</summary>
        internal static List<string> RunPlugin(string registry, params string[] requests)
        {
            string runPlugin = Path.Combine(BrowserHosts.Root, "examples/RunPlugin/bin/Debug/net48/RunPlugin.exe");
            // RunPlugin.exe runs in process mode over the whole out/packages folder, from the temp
            // folder as working directory.
            var info = new ProcessStartInfo("mono", $"\"{runPlugin}\" process \"{Path.Combine(BrowserHosts.Root, "out/packages")}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath(),
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (registry != null)
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var run = Process.Start(info))
            {
                foreach (var request in requests)
                    run.StandardInput.WriteLine(request);
                // Closing input ends the session after the last request, so reading output to its
                // end returns.
                run.StandardInput.Close();
                // Error output is read alongside, so the child cannot block on a full error pipe
                // while output is read.
                var error = run.StandardError.ReadToEndAsync();
                string output = run.StandardOutput.ReadToEnd();
                Assert.True(run.WaitForExit(60000));
                // Lines are split on "\n" and trimmed, which also removes a trailing "\r".
                return output.Split('\n').Select(l => l.Trim()).ToList();
            }
        }

        [Fact]
        public void RunPlugin_RunsTheDriverInThePluginProcess()
        {
            // A successful GetTitle prints the bare title as a line. A failed Acquire prints a
            // line starting with {"Code":1 that names the error.
            var lines = RunPlugin(null, "GUIChrome Acquire {\"value\":\"Page A\",\"mode\":\"title\"}", "GUIChrome GetTitle",
                "GUIChrome Acquire {\"value\":\"No such page\",\"mode\":\"title\"}");
            Assert.Contains("Page A", lines);
            Assert.Contains(lines, l => l.StartsWith("{\"Code\":1") && l.Contains("NotOpenWebPageType"));
        }
    }

    /// <summary>
    /// The plugin's own errors: the environment check (no services key, no AppXSVC process), no host,
    /// a tab that does not exist, a closed tab; and closing a tab and all of them (the stand-in ends
    /// with its last tab).
    /// </summary>
    public class ChromeErrorTests
    {
        [Fact]
        public void EnvironmentCheck_AsksForTheServicesKey_InTheMachinesHive()
        {
            // The plugin process reads a registry of its own (MONO_REGISTRY_PATH): first the services key
            // without the service's key (Mono keeps a key as a folder), then with it.
            string registry = Path.Combine(Path.GetTempPath(), "cyvaro_registry_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(registry, "LocalMachine/system/currentcontrolset/services"));
            try
            {
                string acquire = "GUIChrome Acquire {\"value\":\"Page A\",\"mode\":\"title\"}";
                // With only the services folder present, Acquire answers Code 1 with 995; once
                // Service installs into the same folder, 995 no longer appears.
                Assert.Contains(ChromeTests.RunPlugin(registry, acquire), l => l.StartsWith("{\"Code\":1") && l.Contains("995"));
                ChromeHost.Service(registry);
                Assert.DoesNotContain(ChromeTests.RunPlugin(registry, acquire), l => l.Contains("995"));
            }
            finally
            {
                // The registry folder is removed even if an assertion fails.
                Directory.Delete(registry, true);
            }
        }

        [Fact]
        public void EnvironmentCheck_MissingHostOrTab_AndClosedTabs_AnswerThePluginsErrors()
        {
            // No processes are started here, so each one can be added in turn and the answer
            // checked at every stage.
            using (var c = new ChromeHost(false))
            {
                ChromeHost.Service();
                // The key is installed but AppXSVC is not running, and the answer contains 996.
                Assert.Contains("996", c.Run("Acquire", new { value = "Page A", mode = "title" }));
                var appx = ChromeHost.Start(ChromeHost.AppXBin, "AppXSVC");
                try
                {
                    // With AppXSVC running but no host, no tab can be found.
                    Assert.Contains("NotOpenWebPageType", c.Run("Acquire", new { value = "Page A", mode = "title" }));
                    var host = ChromeHost.Start(BrowserHosts.HostBin, ChromeHost.HostName, c.Url("a.html"), c.Url("b.html"));
                    try
                    {
                        Assert.Contains("NotOpenWebPageType", c.Run("Acquire", new { value = "No such page", mode = "title" }));
                        c.Run("Acquire", new { value = "Page A", mode = "title" });
                        // Close ends the acquired tab. After it, GetTitle and acquiring Page A
                        // both fail, while Page B is still there.
                        Assert.Equal("", c.Run("Close"));
                        Assert.Contains("NotOpenWebPageType", c.Run("GetTitle"));
                        Assert.Contains("NotOpenWebPageType", c.Run("Acquire", new { value = "Page A", mode = "title" }));
                        Assert.Equal("Page B", (string)JObject.Parse(c.Run("Acquire", new { value = "Page B", mode = "title" }))["title"]);
                        Assert.Equal("", c.Run("CloseAll"));
                        // CloseAll closes the last tab, and the host process exits with it;
                        // afterwards even Minimized finds no tab.
                        Assert.True(host.WaitForExit(10000));
                        Assert.Contains("NotOpenWebPageType", c.Run("Minimized"));
                    }
                    finally
                    {
                        // Stop also handles a host that has already exited, as it has after
                        // CloseAll.
                        ChromeHost.Stop(host);
                    }
                }
                finally
                {
                    ChromeHost.Stop(appx);
                }
            }
        }
    }
}
