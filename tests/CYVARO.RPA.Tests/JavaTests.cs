using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CYVARO.RPA.Plugin.Core.Entities;
using CYVARO.RPA.Plugin.Java;
using CYVARO.RPA.WinAutomation.CommonUtility;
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
        private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/JavaPipeHost/bin/Debug/net48"));
        private Process process;

        public JavaPipeHostProcess(string pipe)
        {
            var watch = Stopwatch.StartNew();
            while (!Start(pipe))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(3), "the Java pipe host did not start");
                Thread.Sleep(2000);
            }
        }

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
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }

    public class JavaTests
    {
        private const string OrderNumber = @"[{""type"":""java""},{""role"":""frame"",""name"":""Order Entry""},{""role"":""text"",""name"":""Order number""}]";

        [Fact]
        public void PipeServiceWraperGetsTheJavaProcessAnswer()
        {
            var pipe = "java-test-" + Guid.NewGuid().ToString("N");
            using (new JavaPipeHostProcess(pipe))
            {
                var wraper = new PipeServiceWraper(pipe);
                JMessage reply = wraper.SendJavaActinMessage(new JavaMessage { action = "GetText", selector = OrderNumber });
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
            var wraper = new PipeServiceWraper("java-test-" + Guid.NewGuid().ToString("N"));
            var watch = Stopwatch.StartNew();
            var e = Assert.Throws<ErrorFactory.RpaException>(() => wraper.SendJavaActinMessage(new JavaMessage { action = "GetText", selector = OrderNumber }));
            Assert.Equal(eErrorMessageType.GetMessageErrorMessage, e.ErrorMessageType);
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(14));
        }
    }
}
