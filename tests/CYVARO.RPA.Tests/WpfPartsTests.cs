using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYVARO.RPA.Tentacle;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The WPF parts' code that runs without WPF: Tentacle's command decoding. (TurnPage's page list
    /// cannot run here: its base class Control lives in PresentationFramework, which Mono lacks.)
    /// </summary>
    public class WpfPartsTests
    {
        private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Tentacle.log");

        private static string Base64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

        // Runs the steps App.OnStartup and MainWindow.Loaded run, and returns the log lines they wrote.
        private static async Task<string> React(string arg)
        {
            CommandReactor.Command = null;
            var start = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            CommandReactor.TryParseCommand(arg);
            await CommandReactor.ReactAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);
            using (var f = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                f.Position = start;
                return new StreamReader(f).ReadToEnd();
            }
        }

        [Fact]
        public async Task Tentacle_CommandWithBadPayload_LogsTheCommandsOwnError()
        {
            // The command decodes; its payload is no ScreenInfo, so UpdateDisplaySetting fails before any request.
            var log = await React(Base64("{\"Action\":\"UpdateDisplaySetting\",\"ZServer\":\"http://127.0.0.1:9\",\"Payload\":{\"Width\":\"1920px\",\"Height\":1080,\"Scale\":1.0}}"));

            Assert.Equal("UpdateDisplaySetting", CommandReactor.Command.Action);
            Assert.Equal("http://127.0.0.1:9", CommandReactor.Command.ZServer);
            Assert.Contains("[ERROR] UpdateDisplaySetting EX:", log);
            Assert.Contains("Could not convert string to integer: 1920px. Path 'Width'", log);
            Assert.DoesNotContain("TryParseCommand", log);
            Assert.Contains("UpdateDisplaySetting 结束", log);
        }

        [Fact]
        public async Task Tentacle_ArgumentThatIsNoCommandJson_LogsTheDecodingErrorAndDoesNothing()
        {
            var log = await React(Base64("{\"Action\":\"ReportScreen\","));

            Assert.Null(CommandReactor.Command);
            Assert.Contains("[ERROR] TryParseCommand Ex:Newtonsoft.Json", log);
            Assert.Contains("CommanderAction: ", log);
            Assert.DoesNotContain("ReportScreen 开始", log);
        }
    }
}
