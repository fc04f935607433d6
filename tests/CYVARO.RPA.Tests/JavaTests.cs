/*
 * Runs Java element actions two ways and checks the answers. The first way finds elements
 * in-process through JavaNode. The second way sends requests over a named pipe to a separate host
 * process, either directly through PipeServiceWraper or through the Element package that the
 * plugin loader runs. JavaPipeHostProcess starts that host on a given pipe name and kills it on
 * dispose, so each pipe test keeps its calls inside a using block. Selectors are JSON arrays of
 * steps, and pipe selectors begin with a {"type":"java"} step. Two tests send requests with no
 * host serving the pipe and time how long the error takes to come back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using CYVARO.RPA.Java;
using CYVARO.RPA.Plugin.Core.Entities;
using CYVARO.RPA.Plugin.Java;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The Java-side process stand-in, started as the README starts it (mono JavaPipeHost.exe), on the
    /// tree stubs/WindowsAccessBridgeInterop/java-tree.json. A pipe another process serves already makes
    /// it exit at once; it is started again until the pipe is free.
    /// </summary>
    public sealed class JavaPipeHostProcess : IDisposable
    {
        /// <summary>
        /// The path is resolved five levels up from the test binary folder, and mono runs
        /// JavaPipeHost.exe with this as its working directory.
        /// </summary>
        private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/JavaPipeHost/bin/Debug/net48"));
        private Process process;

        public JavaPipeHostProcess(string pipe)
        {
            // Start is retried every two seconds. After three minutes Assert.True fails and throws
            // from the constructor, so the using block never runs and Dispose is never reached.
            var watch = Stopwatch.StartNew();
            while (!Start(pipe))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(3), "the Java pipe host did not start");
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Returns true only when the first line the host writes begins with "JavaPipeHost serving
        /// pipe". ReadLine blocks until the host writes a line or exits, and it gives null when the
        /// output closes because the process ended.
        /// </summary>
        private bool Start(string pipe)
        {
            process = Process.Start(new ProcessStartInfo("mono", "JavaPipeHost.exe --pipe " + pipe)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            var serving = process.StandardOutput.ReadLine();
            return serving != null && serving.StartsWith("JavaPipeHost serving pipe");
        }

        public void Dispose()
        {
            // The field holds the most recently started process, which is the one that reported
            // serving; it is killed only if still running.
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }

    /// <summary>
    /// Java elements: 020's JavaNode over the Access Bridge stand-in (the two JVMs of
    /// stubs/WindowsAccessBridgeInterop/java-tree.json, copied beside the tests), 029's PipeServiceWraper
    /// and SDK's java branches (the Element package, as the plugin loader creates SDK) against the Java
    /// pipe host stand-in, which plays the same tree in its own process.
    /// </summary>
    public class JavaTests
    {
        /// <summary>
        /// The frame step that every Java selector in these tests starts from, apart from the Notes
        /// lookup.
        /// </summary>
        private const string OrderEntry = @"{""role"":""frame"",""name"":""Order Entry""}";

        private static JavaNode Find(params string[] steps)
        {
            // The steps are joined into one JSON array selector. The method returns the first
            // result of FindAll(null, 1, 500), or null when nothing matches or the result is not a
            // JavaNode.
            return new JavaNode("[" + string.Join(",", steps) + "]").FindAll(null, 1, 500).FirstOrDefault() as JavaNode;
        }

        [Fact]
        public void SelectorFindsTheElementInTheJvmThatHoldsIt()
        {
            var note = Find(@"{""role"":""frame"",""name"":""Notes""}", @"{""role"":""text""}");
            Assert.Equal("Note", note.Name);
            var save = Find(OrderEntry, @"{""role"":""push button"",""name"":""Save""}");
            Assert.Equal(new Rectangle(600, 530, 100, 30), save.GetRegion(3));
            Assert.Null(Find(OrderEntry, @"{""role"":""push button"",""name"":""Print""}"));
        }

        [Fact]
        public void TextIsSetOnlyWhereJavaTakesIt()
        {
            var customer = Find(OrderEntry, @"{""role"":""text"",""name"":""Customer name""}");
            // With isReplace 0 the whole text is replaced. Finding the field again through a
            // name-only step shows the change is held by the element, not only by this node.
            customer.SetText("ACME", 0, false);
            Assert.Equal("ACME", Find(OrderEntry, @"{""name"":""Customer name""}").GetText());
            // isReplace other than 0 appends.
            customer.SetText(" Ltd", 1, false);
            Assert.Equal("ACME Ltd", customer.GetText());

            var order = Find(OrderEntry, @"{""role"":""text"",""name"":""Order number""}");
            // The Order number field refuses text, so SetText throws setTextContentsFailed and the
            // field keeps its value SO-1001.
            var e = Assert.Throws<AutomationException>(() => order.SetText("SO-2", 0, false));
            Assert.Equal(eErrorMessageType.setTextContentsFailed, e.ErrorMessageType);
            Assert.Equal("SO-1001", order.GetText());
        }

        [Fact]
        public void CheckStateIsReadFromTheCurrentValue()
        {
            // In-process, a checked element reads "✓" and an unchecked one "X". A push button has
            // no check state, so reading it throws ElementTypeMismatch.
            Assert.Equal("✓", Find(OrderEntry, @"{""name"":""Pay by card""}").GetElementCheck());
            Assert.Equal("X", Find(OrderEntry, @"{""name"":""Pay in cash""}").GetElementCheck());
            Assert.Equal("X", Find(OrderEntry, @"{""name"":""Express""}").GetElementCheck());
            var e = Assert.Throws<AutomationException>(() => Find(OrderEntry, @"{""name"":""Save""}").GetElementCheck());
            Assert.Equal(eErrorMessageType.ElementTypeMismatch, e.ErrorMessageType);
        }

        [Fact]
        public void ListSelectionByNameOrIndex()
        {
            var list = Find(OrderEntry, @"{""role"":""list"",""name"":""Colour""}");
            Assert.Equal("Red", list.GetElementSelect());
            // With type 1 the value is an item name. With type 0 the value is an index: "1" picks
            // Green, while "3" is out of range and its InputIDXOutOfRange error arrives as the
            // inner exception.
            list.SetElementSelect(1, "Blue");
            Assert.Equal("Blue", list.GetElementSelect());
            Assert.Equal("Blue", list.GetText());
            list.SetElementSelect(0, "1");
            Assert.Equal("Green", list.GetElementSelect());
            var e = Assert.Throws<AutomationException>(() => list.SetElementSelect(0, "3"));
            Assert.Equal(eErrorMessageType.InputIDXOutOfRange, ((RPAException)e.InnerException).ErrorMessageType);
        }

        [Fact]
        public void ANodesOwnSelectorFindsItAgain()
        {
            var cell = Find(OrderEntry, @"{""role"":""table""}", @"{""name"":""5""}");
            // The generated selector carries the cell's row, so rebuilding from it matches exactly
            // one element, which Single enforces, at the same region.
            var selector = cell.NodeSelector;
            Assert.Contains(@"""row"": ""1""", selector);
            var again = new JavaNode(selector).FindAll(null, 1, 500).Single() as JavaNode;
            Assert.Equal(cell.GetRegion(3), again.GetRegion(3));
        }

        /// <summary>
        /// A full pipe selector: the java type step, then the frame, then the field.
        /// </summary>
        private const string OrderNumber = @"[{""type"":""java""},{""role"":""frame"",""name"":""Order Entry""},{""role"":""text"",""name"":""Order number""}]";

        [Fact]
        public void PipeServiceWraperGetsTheJavaProcessAnswer()
        {
            // A fresh GUID name means no other run can be serving this pipe.
            var pipe = "java-test-" + Guid.NewGuid().ToString("N");
            using (new JavaPipeHostProcess(pipe))
            {
                var wraper = new PipeServiceWraper(pipe);
                JMessage reply = wraper.SendJavaActinMessage(new JavaMessage { action = "GetText", selector = OrderNumber });
                // A status of 1 means success and info holds the text. A missing element gives
                // status 0, with the error type's name inside the message.
                Assert.Equal(1, reply.status);
                Assert.Equal("SO-1001", reply.info);
                Assert.True(wraper.IsConnected);

                reply = wraper.SendJavaActinMessage(new JavaMessage { action = "GetText", selector = OrderNumber.Replace("Order number", "Invoice") });
                Assert.Equal(0, reply.status);
                Assert.Contains(eErrorMessageType.ElementNotFound.ToString(), reply.message);
            }
        }

        [Fact]
        public void PipeServiceWraperWithoutTheJavaProcessFailsAfterItsWaits()
        {
            // No host serves this new name, so the call throws GetMessageErrorMessage only after
            // at least 14 seconds of waiting.
            var wraper = new PipeServiceWraper("java-test-" + Guid.NewGuid().ToString("N"));
            var watch = Stopwatch.StartNew();
            var e = Assert.Throws<ErrorFactory.RpaException>(() => wraper.SendJavaActinMessage(new JavaMessage { action = "GetText", selector = OrderNumber }));
            Assert.Equal(eErrorMessageType.GetMessageErrorMessage, e.ErrorMessageType);
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(14));
        }

        /// <summary>The build's Element package, run by the plugin loader as the plugin process runs it.</summary>
        private static Func<string, JObject, JObject> ElementSdk()
        {
            // The package root is a fresh temp folder that holds only Element/plugin.json. It is
            // deleted right after Init, before any Run call.
            string root = Path.Combine(Path.GetTempPath(), "cyvaro_java_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Element"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../out/packages/Element/plugin.json"), Path.Combine(root, "Element/plugin.json"));
            var loader = new CYVARO.RPA.PluginLoader.PluginLoader();
            loader.Init(root, AppDomain.CurrentDomain.BaseDirectory);
            Directory.Delete(root, true);
            // Each call turns the args JObject into a JSON string for Run and parses the reply
            // string back into a JObject.
            return (action, args) => JObject.Parse(loader.Run("Element", action, args.ToString()));
        }

        /// <summary>
        /// For example, Java(@"{""name"":""Express""}") gives
        /// [{"type":"java"},{"role":"frame","name":"Order Entry"},{"name":"Express"}].
        /// </summary>
        private static string Java(string step) => "[{\"type\":\"java\"}," + OrderEntry + "," + step + "]";

        [Fact]
        public void SdkJavaCallsReachTheJavaProcessAndComeBackWithItsAnswer()
        {
            // The host serves the fixed name the SDK's java branch connects to. If another run
            // holds that name, the constructor keeps retrying until the name is free.
            using (new JavaPipeHostProcess("CYVARO.RPA.Java"))
            {
                var sdk = ElementSdk();
                string customer = Java(@"{""name"":""Customer name""}");
                Assert.Equal(1, (int)sdk("SetText", new JObject { ["selector"] = customer, ["txt"] = "ACME" })["status"]);
                Assert.Equal("ACME", (string)sdk("GetText", new JObject { ["selector"] = customer })["info"]);

                string express = Java(@"{""name"":""Express""}");
                // Through the SDK, check state reads "ok" or "no" instead of the "✓" and "X" seen
                // in-process.
                Assert.Equal("no", (string)sdk("GetElementCheck", new JObject { ["selector"] = express })["info"]);
                // Clicking Express toggles it from "no" to "ok".
                Assert.Equal(1, (int)sdk("MouseClick", new JObject { ["selector"] = express })["status"]);
                Assert.Equal("ok", (string)sdk("GetElementCheck", new JObject { ["selector"] = express })["info"]);
                // Checking Pay in cash leaves Pay by card reading "no", so the two behave as a
                // single choice.
                sdk("SetElementCheck", new JObject { ["selector"] = Java(@"{""name"":""Pay in cash""}"), ["check"] = 1 });
                Assert.Equal("no", (string)sdk("GetElementCheck", new JObject { ["selector"] = Java(@"{""name"":""Pay by card""}") })["info"]);

                string colour = Java(@"{""role"":""list""}");
                // selectType 1 selects by item name, as SetElementSelect(1, ...) does in-process.
                sdk("SetElementSelect", new JObject { ["selector"] = colour, ["selectType"] = 1, ["setValue"] = "Green" });
                Assert.Equal("Green", (string)sdk("GetElementSelect", new JObject { ["selector"] = colour, ["selectType"] = 1 })["info"]);

                // info is itself a JSON string, so it is parsed again. Save reports the same 600,
                // 530, 100 by 30 region as in-process.
                JObject region = JObject.Parse((string)sdk("GetRegion", new JObject { ["selector"] = Java(@"{""name"":""Save""}") })["info"]);
                Assert.Equal("600", (string)region["x"]);
                Assert.Equal("30", (string)region["height"]);

                // A highlighted existence check of an element without size is answered with the refusal.
                JObject hidden = sdk("IsElementExist", new JObject { ["selector"] = Java(@"{""name"":""Hint""}"), ["isHighlighting"] = true });
                Assert.Equal(0, (int)hidden["status"]);
                Assert.Equal("FindSpecifiedElement: NegativeNumberOfPixels", (string)hidden["message"]);

                // Failure messages take the form "operation: error type", so a missing element
                // during GetText reads "ElementGetText: ElementNotFound".
                JObject missing = sdk("GetText", new JObject { ["selector"] = Java(@"{""name"":""Print""}") });
                Assert.Equal(0, (int)missing["status"]);
                Assert.Equal("ElementGetText: ElementNotFound", (string)missing["message"]);
            }
        }

        [Fact]
        public void SdkJavaCallWithoutTheJavaProcessAnswersServiceIsFailAfterItsWait()
        {
            // Another run on this machine may serve the SDK's pipe for a while: wait until it is free.
            var watch = Stopwatch.StartNew();
            // The SDK's pipe name is fixed, so the test waits until no run serves it before
            // expecting a failure.
            while (Served("CYVARO.RPA.Java"))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(3), "the SDK's pipe stayed served");
                Thread.Sleep(2000);
            }
            var sdk = ElementSdk();
            watch.Restart();
            // With no host, the SDK does not throw. It returns status 0 with ServiceIsFail after
            // at least 10 seconds.
            JObject reply = sdk("GetText", new JObject { ["selector"] = Java(@"{""name"":""Customer name""}") });
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(10));
            Assert.Equal(0, (int)reply["status"]);
            Assert.Equal("ElementGetText: ServiceIsFail", (string)reply["message"]);
        }

        private static bool Served(string pipe)
        {
            // A client connect with a 200 ms timeout. Any exception, including a timeout, counts
            // as not served, and disposing the probe closes a connection that did succeed.
            using (var probe = new NamedPipeClientStream(".", pipe))
            {
                try
                {
                    probe.Connect(200);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
