using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The Element SDK (020's SDK, GuiElement and its nodes) and NetworkUsbSDK, through the plugin
    /// loader as the plugin process creates them, against the stand-ins in stubs/.
    /// </summary>
    public class ElementSdkTests
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        /// <summary>A package root holding the build's packages of these names.</summary>
        private static CYVARO.RPA.PluginLoader.PluginLoader Loader(params string[] packages)
        {
            string root = Path.Combine(Path.GetTempPath(), "cyvaro_element_packages");
            foreach (string name in packages)
            {
                Directory.CreateDirectory(Path.Combine(root, name));
                File.Copy(Path.Combine(Root, "out/packages", name, "plugin.json"), Path.Combine(root, name, "plugin.json"), true);
            }
            var loader = new CYVARO.RPA.PluginLoader.PluginLoader();
            loader.Init(root, AppDomain.CurrentDomain.BaseDirectory);
            return loader;
        }

        private static JObject Run(CYVARO.RPA.PluginLoader.PluginLoader loader, string plugin, string action, JObject args)
        {
            return JObject.Parse(loader.Run(plugin, action, args.ToString()));
        }

        private static Color ScreenPixel(int x, int y)
        {
            using (Bitmap bitmap = GuiElement.GetSreenShot(new Rectangle(x, y, 1, 1)))
            {
                return bitmap.GetPixel(0, 0);
            }
        }

        [Fact]
        public void NetworkUsbOpensAndClosesHubPortsThroughCmd()
        {
            // cmd.exe and the hub tool (top, setport, cusport) are the stand-ins, found on PATH as
            // cmd finds them; the hub 127.0.0.1:7000 has four ports.
            string state = Path.Combine(Path.GetTempPath(), "cyvaro_usbhub.json");
            File.WriteAllText(state, "{\"hubs\":{\"127.0.0.1:7000\":{\"ports\":4,\"open\":[]}}}");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("USBHUB_STATE", state);
            Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator.ToString(),
                Path.Combine(Root, "stubs/cmd/bin/Debug/net48"), Path.Combine(Root, "stubs/UsbHubTool/bin/Debug/net48"), path));
            try
            {
                var loader = Loader("NetworkUsb");
                JObject port = new JObject { ["ipAddress"] = "127.0.0.1", ["port"] = 7000, ["channel"] = "2" };

                Assert.Equal("端口开启成功", (string)Run(loader, "NetworkUsb", "Open", port)["info"]);
                Assert.Equal("2", (string)JObject.Parse(File.ReadAllText(state))["hubs"]["127.0.0.1:7000"]["open"][0]);

                Assert.Equal("端口关闭成功", (string)Run(loader, "NetworkUsb", "Close", port)["info"]);
                Assert.Empty(JObject.Parse(File.ReadAllText(state))["hubs"]["127.0.0.1:7000"]["open"]);

                // A port the hub does not have: the tool answers no success, the SDK keeps its default.
                port["channel"] = "9";
                JObject missing = Run(loader, "NetworkUsb", "Open", port);
                Assert.Equal(1, (int)missing["status"]);
                Assert.Equal("端口已经在使用", (string)missing["info"]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("USBHUB_STATE", null);
            }
        }

        [Fact]
        public void NetworkUsbRefusesArgumentsCmdWouldInterpret()
        {
            var loader = Loader("NetworkUsb");
            JObject reply = Run(loader, "NetworkUsb", "Close", new JObject { ["ipAddress"] = "127.0.0.1&calc", ["port"] = 7000, ["channel"] = "1" });
            Assert.Equal(0, (int)reply["status"]);
            Assert.Equal("参数包含非法字符", (string)reply["message"]);
        }

        [Fact]
        public void HighlightBoxPaintsWhileItsCallerWaitsAndGoes()
        {
            // SDK.Highlighting's steps: the box on the rectangle, shown, the caller sleeps, hidden.
            Rectangle rect = new Rectangle(40, 60, 120, 80);
            GuiElement.Highlighting(rect);
            GuiElement.overlayForm.Show();
            Thread.Sleep(300);
            Color shown = ScreenPixel(rect.X + 60, rect.Y + 40);
            GuiElement.Highlighting(new Rectangle());
            GuiElement.overlayForm.Hide();
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);

            Assert.Equal(Color.Red.ToArgb(), shown.ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), ScreenPixel(rect.X + 60, rect.Y + 40).ToArgb());
        }

        [Fact]
        public void InspectorFirstF2PausesSoEscapeReportsThePause()
        {
            GuiElement.overlayForm.StartInspect("", false, "", 0);
            GuiElement.overlayForm.inspectorStatus.InspectStatusChange();
            GuiElement.overlayForm.KeyCancel();
            Assert.Equal("拾取已暂停", GuiElement.overlayForm.IsPause);
        }

        [Fact]
        public void SelectorKindStepNamesTheNodeAndNothingFoundIsNull()
        {
            string selector = "[{\"type\":\"chrome\"},{\"tag\":\"input\",\"id\":\"kw\"}]";
            GuiElement.ParseSelector(ref selector, out string kind);
            Assert.Equal("chrome", kind);
            Assert.Equal("input", (string)JArray.Parse(selector)[0]["tag"]);
            // No browser with the extension runs here: the Chrome node finds no tab, so no element.
            Assert.Null(GuiElement.FromSelector(selector, kind, true, ""));

            // A selector without a kind step keeps its steps and names no node.
            string plain = "[{\"Name\":\"OK\"}]";
            GuiElement.ParseSelector(ref plain, out string none);
            Assert.Equal(string.Empty, none);
            Assert.Null(GuiElement.FromSelector(plain, none, true, ""));
        }

        [Fact]
        public void SdkHighlightsARectangleAndRefusesAnEmptyOne()
        {
            var loader = Loader("Element");
            Assert.Equal("ok", (string)Run(loader, "Element", "Highlighting", new JObject { ["rec"] = "40, 60, 120, 80" })["info"]);
            Assert.Equal("FindSpecifiedElement: SelectorIsNullError", (string)Run(loader, "Element", "Highlighting", new JObject { ["rec"] = "0, 0, 0, 0" })["message"]);
        }

        [Fact]
        public void SdkAnswersElementNotFoundForASelectorThatFindsNothing()
        {
            var loader = Loader("Element");
            JObject chrome = Run(loader, "Element", "IsElementExist", new JObject { ["selector"] = "[{\"type\":\"chrome\"},{\"id\":\"kw\"}]" });
            Assert.Equal(0, (int)chrome["status"]);
            Assert.Equal("FindSpecifiedElement: ElementNotFound", (string)chrome["message"]);
            // A Windows selector goes to UIANode and FlaUI's UI Automation, which needs Windows' COM.
            JObject uia = Run(loader, "Element", "MouseClick", new JObject { ["selector"] = "[{\"type\":\"uia\"},{\"ProcessName\":\"notepad\"},{\"Name\":\"OK\"}]" });
            Assert.StartsWith("MouseClick: ElementNotFound, ole32.dll", (string)uia["message"]);
            JObject tree = Run(loader, "Element", "FindAllTree", new JObject { ["selector"] = "[{\"type\":\"uia\"},{\"ProcessName\":\"notepad\"},{\"Name\":\"OK\"}]" });
            Assert.StartsWith("TraverseElementTree: ElementTreeIsEmpty, ole32.dll", (string)tree["message"]);
        }

        [Fact]
        public void SdkOperationScreenshotAnswersTheScreenshotsErrorWhenThePickFindsNothing()
        {
            var loader = Loader("Element");
            // The user leaves the inspector with Escape: nothing is picked, so there is no element to take.
            var escape = new Thread(() =>
            {
                for (int i = 0; i < 300 && !GuiElement.overlayForm.Visible; i++) Thread.Sleep(100);
                GuiElement.overlayForm.BeginInvoke((Action)GuiElement.overlayForm.KeyCancel);
            });
            escape.Start();
            JObject reply = Run(loader, "Element", "OperationScreenshot", new JObject { ["savePath"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png") });
            escape.Join();
            Assert.Equal(0, (int)reply["status"]);
            Assert.StartsWith("ElementScreenshot: ", (string)reply["message"]);
        }

        [Fact]
        public void SdkUnlocksThroughTheHelperAndLocksThroughRdp()
        {
            // The helper, started as the code starts it (its path beside the program), knows one account.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x/RPA/RDP");
            Directory.CreateDirectory(folder);
            string helper = Path.Combine(Root, "stubs/RdpUnlockHelper/bin/Debug/net48");
            File.Copy(Path.Combine(helper, "RdpUnlockHelper.exe"), Path.Combine(folder, "KK2*RPA"), true);
            File.Copy(Path.Combine(helper, "Newtonsoft.Json.dll"), Path.Combine(folder, "Newtonsoft.Json.dll"), true);
            File.WriteAllText(Path.Combine(folder, "RdpUnlockHelper.json"), "{\"accounts\":{\"robot\":\"s3cret\"}}");
            var loader = Loader("Element");
            try
            {
                // RDPLock finds no helper running, starts it, then opens the RDP session.
                Assert.Equal(1, (int)Run(loader, "Element", "RDPLock", new JObject { ["username"] = "robot", ["pwd"] = "s3cret" })["status"]);
                Thread.Sleep(2000);
                JObject unlocked = Run(loader, "Element", "RDPUnlock", new JObject { ["username"] = "robot", ["pwd"] = "s3cret" });
                Assert.Equal(1, (int)unlocked["status"]);
                JObject refused = Run(loader, "Element", "RDPUnlock", new JObject { ["username"] = "robot", ["pwd"] = "wrong" });
                Assert.Equal(0, (int)refused["status"]);
                Assert.Equal("用户名或密码错误", (string)refused["message"]);
            }
            finally
            {
                // Under Mono every managed program is named mono-sgen: the helper is the one whose
                // command line names its file.
                foreach (string proc in Directory.GetDirectories("/proc").Where(d => File.Exists(Path.Combine(d, "cmdline"))
                    && File.ReadAllText(Path.Combine(d, "cmdline")).Contains(Path.Combine(folder, "KK2*RPA"))))
                {
                    Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
                }
            }
        }

        [Fact]
        public void SdkBrowserFacadeAnswersWithItsErrorsWithoutTheExtension()
        {
            var loader = Loader("Element");
            // The driver is picked by a hidden browser name (its stand-in gives "250"), so "chrome" opens nothing.
            Assert.Equal("OpenTheWebpage: OpenNewTaskFailed, Object reference not set to an instance of an object",
                (string)Run(loader, "Element", "Create", new JObject { ["url"] = "http://127.0.0.1/", ["browserType"] = "chrome" })["message"]);
            // Create left a controller with no driver behind it.
            Assert.Equal("WebGetTitle: WebGetTitle, Object reference not set to an instance of an object",
                (string)Run(loader, "Element", "Title", new JObject())["message"]);
        }
    }
}
