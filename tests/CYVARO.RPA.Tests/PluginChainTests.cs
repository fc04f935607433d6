using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYVARO.RPA.Core.Common;
using CYVARO.RPA.Core.IPCExtension;
using CYVARO.RPA.Core.IPCExtension.Message;
using CYVARO.RPA.Core.Log;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>An X server (Xvfb) for the plugin process's window; DISPLAY goes to every child started.</summary>
    public sealed class XServer : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// DISPLAY as it was before Xvfb started; Dispose puts it back.
        /// </summary>
        private readonly string display = Environment.GetEnvironmentVariable("DISPLAY");

        public XServer()
        {
            // Xvfb picks a free display itself and writes its number on -displayfd's descriptor.
            process = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1024x768x24 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until Xvfb reports its display number; Trim drops the trailing
            // newline.
            var free = process.StandardOutput.ReadLine().Trim();
            Environment.SetEnvironmentVariable("DISPLAY", $":{free}");
        }

        public void Dispose()
        {
            // kill with no signal option sends SIGTERM. The wait afterwards is capped at 5 s.
            if (!process.HasExited) Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(5000);
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }
    }

    /// <summary>The core server's log, kept for the asserts.</summary>
    public class ListLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Adds are locked because the server may log from several threads at once.
        /// </summary>
        private void Add(string level, string message) { lock (Lines) Lines.Add(level + " " + message); }
        public void LogTrace(string message, string memberName = "", string sourceFilePath = "") => Add("TRACE", message);
        public void LogDebug(string message, string memberName = "", string sourceFilePath = "") => Add("DEBUG", message);
        public void LogInfo(string message, string memberName = "", string sourceFilePath = "") => Add("INFO", message);
        public void LogWarning(string message, string memberName = "", string sourceFilePath = "") => Add("WARN", message);
        public void LogWarning(string message, Exception exception, string memberName = "", string sourceFilePath = "") => Add("WARN", message);
        public void LogError(string message, string memberName = "", string sourceFilePath = "") => Add("ERROR", message);
        public void LogError(string message, Exception exception, string memberName = "", string sourceFilePath = "") => Add("ERROR", message);
        public void LogError(Exception exception, string memberName = "", string sourceFilePath = "") => Add("ERROR", exception.Message);
    }

    /// <summary>
    /// The plugin chain: the plugin process 004, the PluginLoader, 025's providers and 022's pipe,
    /// with the test package out/test-packages/TestPlugin (tests/TestPlugin).
    /// </summary>
    public class PluginChainTests : IClassFixture<XServer>
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        private static readonly string Bin = Path.Combine(Root, "examples/RunPlugin/bin/Debug/net48");
        private static readonly string Packages = Path.Combine(Root, "out/test-packages");
        private static readonly string Host = Path.Combine(Bin, "CYVARO.RPA.PluginProcess.exe");
        private static readonly string Loader = Path.Combine(Bin, "CYVARO.RPA.PluginLoader.dll");

        private static (int code, string output, string error) Start(string exe, string args, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {args}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath()
            };
            using (var process = Process.Start(info))
            {
                // Both streams are drained before waiting. A child that fills one unread pipe
                // would block, and WaitForExit would never return.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(timeoutMs))
                {
                    // On timeout the child is killed and given 5 s to exit, and the throw names
                    // the command line.
                    process.Kill();
                    process.WaitForExit(5000);
                    throw new TimeoutException($"{exe} {args}");
                }
                return (process.ExitCode, output.Result, error.Result);
            }
        }

        // Mono's net.pipe listener writes its own trace lines to standard output too: the answer is the last JSON line.
        private static string LastLine(string text) => text.Split('\n').Select(l => l.Trim()).Last(l => l.StartsWith("{"));

        [Fact]
        public void Host_ReportsStartedToItsParent_ServesItsPipe_AndExits500WhenTheParentExits()
        {
            var broker = new MessageBroker();
            // The server's pipe name carries the parent's process ID, because the host reports to
            // the pipe named after its -p parent.
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false }))
            using (var server = new IPCServer(new IPCService(new ListLogger(), broker), string.Format(StartConfigContext.PipeNameRoot, parent.Id)))
            using (var started = new Subject("PluginServicesStatus", broker))
            {
                server.Start();
                var host = Process.Start(new ProcessStartInfo(Host, $"\"{Loader}\" -p {parent.Id}") { UseShellExecute = false });
                try
                {
                    started.Pending(30000);
                    // Status 3 is what the host reports once started.
                    Assert.Equal(3, JObject.Parse(started.Value)["Status"].Value<int>());
                    // The host serves its own pipe under the same pattern, named with its own
                    // process ID.
                    Assert.True(IPCClient.Pending(string.Format(StartConfigContext.PipeNameRoot, host.Id)));

                    parent.Kill();
                    parent.WaitForExit();
                    Assert.True(host.WaitForExit(15000));
                    // A Unix exit status keeps only the low byte: 500 & 0xFF = 244 and 400 & 0xFF
                    // = 144.
                    Assert.Equal(500 & 0xFF, host.ExitCode);
                }
                finally
                {
                    if (!host.HasExited) host.Kill();
                }
            }
        }

        [Fact]
        public void Host_PrintsItsHelp_AndEndsWith400ForAMissingLoaderOrAParentThatIsNotRunning()
        {
            var help = Start(Host, "-?");
            Assert.Equal(0, help.code);
            Assert.Contains("Usage: CYVARO.RPA.PluginProcess [options] <PluginLoaderPath>", help.output);

            var missing = Start(Host, $"/no/such/CYVARO.RPA.PluginLoader.dll -p {Process.GetCurrentProcess().Id}");
            Assert.Equal(400 & 0xFF, missing.code);
            Assert.Contains("PluginLoader不存在", missing.error);

            int dead;
            // A process that has already exited gives a parent ID that is no longer running.
            using (var gone = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false }))
            {
                gone.WaitForExit();
                dead = gone.Id;
            }
            var deadParent = Start(Host, $"\"{Loader}\" -p {dead}");
            Assert.Equal(400 & 0xFF, deadParent.code);
            Assert.Contains($"父进程[{dead}]不存在", deadParent.error);
        }

        [Theory]
        [InlineData("instance")]
        [InlineData("appdomain")]
        [InlineData("process")]
        public void RunPlugin_RunsTheDatabasePackagesConnectionTestOnAnSQLiteFileThroughEachProvider(string kind)
        {
            var file = Path.Combine(Path.GetTempPath(), $"pluginchain-{kind}-{Guid.NewGuid():N}.db");
            // The JSON is escaped for both the C# literal and the command line, so each quote
            // reaches the program as \".
            var json = "{\\\"dbtype\\\":4,\\\"connectStr\\\":{\\\"Filepath\\\":\\\"" + file + "\\\"}}";
            try
            {
                // The kind picks the provider: instance, appdomain or process. The database file
                // existing afterwards shows the connection test created it.
                var run = Start(Path.Combine(Bin, "RunPlugin.exe"), $"{kind} \"{Path.Combine(Root, "out/packages")}\" Database TestDbConnection \"{json}\"");
                Assert.Equal(0, run.code);
                Assert.Equal(1, JObject.Parse(LastLine(run.output))["status"].Value<int>());
                Assert.True(File.Exists(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Loader_AnswersAnUnknownPluginActionOrParameterWithItsError()
        {
            var loader = new PluginLoader.PluginLoader();
            Assert.Equal(true, loader.Init(Packages, ""));
            // Loading TestPlugin registers its TestSdk under "TestPlugin.TestSdk".
            Assert.Equal("TestSdk", CYVARO.RPA.Plugin.Core.InstanceManager.GetAbility<object>("TestPlugin.TestSdk").GetType().Name);

            var noPlugin = JObject.Parse(loader.Run("Nope", "Echo", "{}"));
            // Unknown plugins and missing parameters answer JSON with Code 1 and a Message naming
            // the unknown part. A successful Echo returns its raw result.
            Assert.Equal(1, noPlugin["Code"].Value<int>());
            Assert.Contains("Nope", noPlugin["Message"].Value<string>());
            var noAction = JObject.Parse(loader.Run("TestPlugin", "Nope", "{}"));
            Assert.Contains("Nope", noAction["Message"].Value<string>());
            var noParameter = JObject.Parse(loader.Run("TestPlugin", "Echo", "{\"other\":1}"));
            Assert.Equal(1, noParameter["Code"].Value<int>());
            Assert.Equal("x", loader.Run("TestPlugin", "Echo", "{\"TEXT\":\"x\"}"));
        }

        [Fact]
        public async Task SetParam_SavesTheTokenInTokenJson_AndANewLoaderGetsItBack()
        {
            var cwd = Environment.CurrentDirectory;
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pluginchain-token-" + Guid.NewGuid().ToString("N"))).FullName;
            // token.json is written to the current directory, which is process-wide, so a fresh
            // folder is used and restored in finally.
            Environment.CurrentDirectory = folder;
            try
            {
                var logger = new ListLogger();
                var first = new AppDomainProvider(logger, new CommandConsumer(logger));
                await first.PluginLoaderSetParam(Packages, "{\"UserToken\":\"token-1\"}");
                var saved = JObject.Parse(File.ReadAllText("token.json"));
                Assert.DoesNotContain("token-1", saved.ToString());
                // The file maps the client process ID to the encrypted parameters, so the plain
                // token never appears in it.
                Assert.Equal("{\"UserToken\":\"token-1\"}", SercurityUtils.Decrypt(saved[Global.ClientProcessId.ToString()].Value<string>()));
                first.Dispose();

                var restarted = new AppDomainProvider(logger, new CommandConsumer(logger));
                // A new provider gets the token from the file without another SetParam.
                Assert.Equal("token-1", await restarted.PluginLoaderRun(Packages, "TestPlugin", "UserToken", "{}"));
                restarted.Dispose();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task InstanceProvider_DisposeCancelsTheWaitForARunningCommand()
        {
            var logger = new ListLogger();
            var provider = new InstanceProvider(logger, new CommandConsumer(logger));
            var run = Task.Run(() => provider.PluginLoaderRun(Packages, "TestPlugin", "Sleep", "{\"milliseconds\":20000}"));
            // After 1.5 s of a 20 s Sleep, Dispose must end the wait within 5 s with the Message
            // "cancel".
            Thread.Sleep(1500);
            await provider.PluginLoaderDispose(Packages);
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
            Assert.Equal("cancel", JObject.Parse((string)await run)["Message"].Value<string>());
        }

        [Fact]
        public async Task ProcessProvider_ATimeoutRestartsThePluginProcess_WhichGetsTheTokenBack()
        {
            var cwd = Environment.CurrentDirectory;
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pluginchain-timeout-" + Guid.NewGuid().ToString("N"))).FullName;
            Environment.CurrentDirectory = folder;
            var logger = new ListLogger();
            var broker = new MessageBroker();
            var server = new IPCServer(new IPCService(logger, broker));
            server.Start();
            var facade = new PluginProcessFacade(logger, broker, Host, Loader);
            try
            {
                var provider = new PluginProcessProvider(logger, facade);
                await provider.PluginLoaderSetParam(Packages, "{\"UserToken\":\"token-2\"}");
                var first = (string)await provider.PluginLoaderRun(Packages, "TestPlugin", "ProcessId", "{}");

                // The last argument limits the wait; the 20 s Sleep outlasts it, giving Code
                // 499000401.
                var timedOut = JObject.Parse((string)await provider.PluginLoaderRun(Packages, "TestPlugin", "Sleep", "{\"milliseconds\":20000}", default, 1000));
                Assert.Equal("499000401", timedOut["Code"].Value<string>());

                // After the timeout the facade starts a new plugin process; wait up to 30 s for
                // Started with a different process ID.
                Assert.True(SpinWait.SpinUntil(() => facade.Status == PluginProcessStatus.Started && facade.CurrentPluginProcessId.ToString() != first, 30000));
                Assert.NotEqual(first, await provider.PluginLoaderRun(Packages, "TestPlugin", "ProcessId", "{}"));
                // The restarted process still answers token-2 without another SetParam.
                Assert.Equal("token-2", await provider.PluginLoaderRun(Packages, "TestPlugin", "UserToken", "{}"));
            }
            finally
            {
                // The facade goes first, then the server. The working directory is restored before
                // the folder it points at is deleted.
                facade.Dispose();
                server.Close();
                Environment.CurrentDirectory = cwd;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task IPCService_PublishesPluginServicesStatusToTheBrokersSubscriber()
        {
            var broker = new MessageBroker();
            using (var server = new IPCServer(new IPCService(new ListLogger(), broker), string.Format(StartConfigContext.PipeNameRoot, "status-test")))
            {
                server.Start();
                // The subscription runs on another task; the 200 ms sleep lets it register before
                // the message is sent.
                var received = Task.Run(() => broker.SubscribeSync("PluginServicesStatus", 20000));
                Thread.Sleep(200);
                var answer = IPCClient.Send(server.PipeName, "PluginServicesStatus", "{\"TerminalType\":0,\"Data\":{\"Status\":3}}");
                // A known topic answers "Updated!" and hands Data to the subscriber; an unknown
                // topic makes Send throw.
                Assert.Equal("Updated!", answer.Result);
                Assert.Equal(3, JObject.Parse(await received)["Status"].Value<int>());
                Assert.ThrowsAny<Exception>(() => IPCClient.Send(server.PipeName, "Unknown", "{\"TerminalType\":0,\"Data\":1}"));
            }
        }
    }
}
