/*
 * Integration tests for the relay server, which runs as a separate process shared by every test in
 * RelayTests through an xUnit class fixture. RelayProcess waits for any earlier relay on the fixed
 * URL to go away, starts the executable, and polls the SignalR negotiate endpoint until it
 * answers; Dispose kills the process. The tests open two SignalR persistent connections, one with
 * the query clientId=RPA and one with type=browser. They check that each side receives only what
 * the other sent, that messages arrive complete and in order, that connects and disconnects are
 * logged, and that a cross-origin allow header is granted only to an extension origin.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>The relay, started as the README starts it: through the runtime named as the program beside
    /// the exe (./CYVARO.RPA.BrowserAutomationServer CYVARO.RPA.BrowserAutomationServer.exe), so that the
    /// Sogou plugin finds its process by name.</summary>
    public sealed class RelayProcess : IDisposable
    {
        public const string Url = "http://127.0.0.1:52050/rpa";
        /// <summary>
        /// Resolved by walking five levels up from the test binaries' folder, so it depends on the
        /// repository layout and build output path staying as they are.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../016_CYVARO/bin/Debug/net48"));
        /// <summary>
        /// The relay's log file under the user's application-data folder; the first test reads it
        /// after both connections have stopped.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CYVARO.RPA.BrowserAutomationServer", "log.txt");
        private readonly Process process;

        public RelayProcess()
        {
            // Without this wait, a relay left over from another run would answer at once, and the
            // fixture would test that process instead of its own.
            WaitUntilNoRelay();
            var info = new ProcessStartInfo(Path.Combine(Folder, "CYVARO.RPA.BrowserAutomationServer"), "CYVARO.RPA.BrowserAutomationServer.exe")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively and accept either
            // path separator.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(info);
            // Polls every 200 ms for at most 30 seconds and stops early if the process exits. The
            // Assert after the loop then fails with a message instead of letting the tests hang.
            var watch = Stopwatch.StartNew();
            while (!Answers() && watch.Elapsed < TimeSpan.FromSeconds(30) && !process.HasExited) Thread.Sleep(200);
            Assert.True(Answers(), "the relay did not start");
        }

        /// <summary>Another run of these tests on this machine may hold the relay's port for a while.</summary>
        public static void WaitUntilNoRelay()
        {
            // Returns after three minutes even if a relay still answers; this method never fails
            // on its own.
            var busy = Stopwatch.StartNew();
            while (Answers() && busy.Elapsed < TimeSpan.FromMinutes(3)) Thread.Sleep(500);
        }

        private static bool Answers()
        {
            try
            {
                // Any successful answer to the negotiate request counts as running. A refused
                // connection or an error status raises WebException and counts as not running.
                new WebClient().DownloadString(Url + "/negotiate?clientProtocol=2.1");
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Only a process that is still running is killed. WaitForExit bounds the wait to five
            // seconds, and Dispose returns either way.
            if (!process.HasExited) process.Kill();
            process.WaitForExit(5000);
        }
    }

    public class RelayTests : IClassFixture<RelayProcess>
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Fails the test when the task has not finished within Timeout. Awaiting it afterwards
        /// rethrows any exception the task itself ended with.
        /// </summary>
        private static async Task Within(Task task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(Timeout)));
            await task;
        }

        private static async Task<Connection> Connect(string query, BlockingCollection<string> received)
        {
            var connection = new Connection(RelayProcess.Url, query);
            // Received fires on a connection thread; the BlockingCollection lets the test thread
            // wait for those messages with a timeout.
            connection.Received += received.Add;
            await Within(connection.Start());
            return connection;
        }

        private static string Next(BlockingCollection<string> received)
        {
            // TryTake blocks for up to Timeout, and each call consumes one message, so two calls
            // wait for two messages.
            Assert.True(received.TryTake(out string message, Timeout), "no message within the timeout");
            return message;
        }

        [Fact]
        public async Task EachClientGetsWhatTheOtherSends_NotItsOwn_AndConnectsAndDisconnectsAreLogged()
        {
            // Each connection gets its own queue, so a message echoed back to its own sender would
            // land in the wrong queue and fail the Assert.Empty checks.
            var toPlugin = new BlockingCollection<string>();
            var toBrowser = new BlockingCollection<string>();
            var plugin = await Connect("clientId=RPA", toPlugin);
            var browser = await Connect("type=browser", toBrowser);
            try
            {
                await Within(plugin.Send("{\"Item1\":\"tabs.query\",\"Item2\":{\"active\":true}}"));
                // The status text carries non-ASCII characters, an ampersand and a plus sign, all
                // of which must pass through the transport's encoding unchanged.
                await Within(browser.Send("{\"code\":0,\"status\":\"搜狗 & +\"}"));

                Assert.Equal("{\"Item1\":\"tabs.query\",\"Item2\":{\"active\":true}}", Next(toBrowser));
                Assert.Equal("{\"code\":0,\"status\":\"搜狗 & +\"}", Next(toPlugin));
                // Both queues being empty after one Next each means neither side received its own
                // message, at least by the time these lines run.
                Assert.Empty(toPlugin);
                Assert.Empty(toBrowser);
            }
            finally
            {
                browser.Stop();
                plugin.Stop();
            }
            // Read after Stop, because the disconnect entry is written only once the connection
            // has ended. The plugin is checked with the shorter entry text, so its connection id
            // is what decides the match.
            string log = File.ReadAllText(RelayProcess.LogFile);
            Assert.Contains("browser连接 connectionid :" + browser.ConnectionId, log);
            Assert.Contains("browser断开 connectionid :" + browser.ConnectionId, log);
            Assert.Contains("连接 connectionid :" + plugin.ConnectionId, log);
        }

        [Fact]
        public void AnExtensionPageMayCallTheRelayAcrossOrigins_AWebPageMayNot()
        {
            // Sends the negotiate request with the given Origin header and returns the
            // Access-Control-Allow-Origin value the relay answered, or null when that header is
            // absent.
            string AllowedOrigin(string origin)
            {
                var client = new WebClient();
                client.Headers["Origin"] = origin;
                client.DownloadString(RelayProcess.Url + "/negotiate?clientProtocol=2.1");
                return client.ResponseHeaders["Access-Control-Allow-Origin"];
            }
            Assert.Equal("chrome-extension://abcdefgh", AllowedOrigin("chrome-extension://abcdefgh"));
            // A plain web origin gets no allow header, so a browser would not let that page read
            // the reply.
            Assert.Null(AllowedOrigin("http://example.com"));
        }

        [Fact]
        public async Task MessagesSentBetweenTwoPollsReachTheOtherClientAllAndInOrder()
        {
            var toBrowser = new BlockingCollection<string>();
            // The plugin's own queue is never read here; only delivery to the browser side is
            // checked.
            var plugin = await Connect("clientId=RPA", new BlockingCollection<string>());
            var browser = await Connect("type=browser", toBrowser);
            try
            {
                var sent = Enumerable.Range(1, 20).Select(i => "command " + i).ToList();
                // Each Send is awaited before the next one starts, so the relay receives the
                // twenty messages in a known order.
                foreach (var message in sent) await Within(plugin.Send(message));

                // Next is called once per sent message, and the lists are compared position by
                // position; for example, the fifth message received must be command 5.
                Assert.Equal(sent, sent.Select(m => Next(toBrowser)).ToList());
            }
            finally
            {
                browser.Stop();
                plugin.Stop();
            }
        }
    }
}
