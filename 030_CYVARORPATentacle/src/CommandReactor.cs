/*
 * Turns a Base64-encoded JSON argument into a static ZTentacleCommand and carries out its action
 * against a server reached through a Refit ITentacleService client. TryParseCommand must run
 * first, because ReactAsync only reads the Command it stores. ReportScreen measures the screen
 * through GDI and retries the upload, DisconnectSession runs tscon and reports its log lines, and
 * UpdateDisplaySetting forwards the payload's screen settings.
 */
using CYVARO.RPA.Bot.Contracts.States.OsStates;
using CYVARO.RPA.Bot.Contracts.Tools.ZTentacles;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Logging = CYVARO.RPA.Bot.Common.Logging;
using Services = CYVARO.RPA.Bot.Contracts.Services;

namespace CYVARO.RPA.Tentacle
{
    public class CommandReactor
    {
        /// <summary>
        /// Win32 GDI query that GetScreenInfo uses to read device capabilities by index from a
        /// screen device context.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Decodes info as Base64, reads the bytes as UTF-8 JSON and deserializes the result into
        /// Command. Null or empty input returns without touching Command. Malformed Base64 or JSON
        /// is logged and also leaves Command unchanged.
        /// </summary>
        public static void TryParseCommand(string info)
        {
            try
            {
                if (string.IsNullOrEmpty(info))
                {
                    return;
                }

                var decode = Convert.FromBase64String(info);
                var json = Encoding.UTF8.GetString(decode);
                Command = JsonConvert.DeserializeObject<ZTentacleCommand>(json);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("TryParseCommand Ex:" + ex.ToString());
            }
        }

        /// <summary>
        /// Set by TryParseCommand and read by ReactAsync. It stays null when no argument was given
        /// or parsing failed.
        /// </summary>
        public static ZTentacleCommand? Command { get; set; }

        /// <summary>
        /// Dispatches on Command.Action, and the token bounds the ReportScreen retry loops. A null
        /// Command or an unknown action matches no case and does nothing.
        /// </summary>
        public static async Task ReactAsync(CancellationToken token)
        {
            Logging.Logger.Info($"CommanderAction: {Command?.Action}");
            switch (Command?.Action)
            {
                case Commands.ReportScreen:
                    try
                    {
                        Logging.Logger.Info($"ReportScreen 开始");
                        // Without a server address nothing can be reported, so the whole process
                        // ends here with exit code 0 instead of returning.
                        if (string.IsNullOrEmpty(Command?.ZServer))
                        {
                            Environment.Exit(0);
                        }

                        var client = Refit.RestService.For<Services.ITentacleService>(Command!.ZServer!);

                        var screenInfo = GetScreenInfo();
                        // Keeps measuring until a measurement succeeds or cancellation is
                        // requested; with the token from MainWindow this stops within 60 seconds.
                        while (screenInfo == null && !token.IsCancellationRequested)
                        {
                            screenInfo = GetScreenInfo();
                        }

                        if (screenInfo != null)
                        {
                            // Each failed or throwing upload is retried at once. Returning on the
                            // first success still runs the finally below, so the end is logged
                            // either way.
                            while (!token.IsCancellationRequested)
                            {
                                try
                                {
                                    var resp = await client.UpdateScreenInfo(screenInfo);
                                    if (resp.IsSuccess)
                                    {
                                        return;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Info($"ReportScreen EX:" + ex.ToString());
                    }
                    finally
                    {
                        Logging.Logger.Info($"ReportScreen 结束");
                    }

                    break;

                case Commands.DisconnectSession:
                    try
                    {
                        Logging.Logger.Info($"DisconnectSession 开始");
                        // tscon runs first, and its log lines are collected so they are still sent
                        // when the screen payload is missing.
                        var paths = DisconnectSession();

                        var client = Refit.RestService.For<Services.ITentacleService>(Command!.ZServer!);
                        // Payload is used only when it was deserialized as a JSON token. Any other
                        // type, or null, leaves screenInfo null, so a note is added instead of
                        // calling the server.
                        var screenInfo = (Command.Payload as JToken)?.ToObject<ScreenInfo>();

                        if (screenInfo != null)
                        {
                            await client.UpdateDisplaySetting(screenInfo);
                            paths.Add($"已请求设置操作系统屏幕 {screenInfo}");
                        }
                        else
                        {
                            paths.Add($"未读取到屏幕信息，无法设置操作系统屏幕");
                        }

                        await client.ReportKeepSessionLogs(paths);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("DisconnectSession EX:" + ex.ToString());
                    }
                    finally
                    {
                        Logging.Logger.Info($"DisconnectSession 结束");
                    }

                    break;

                // Matched by a literal string because Commands has no constant for it. It does the
                // display-setting part of DisconnectSession without running tscon.
                case "UpdateDisplaySetting":
                    try
                    {
                        Logging.Logger.Info($"UpdateDisplaySetting 开始");
                        var logs = new List<string>();
                        var client = Refit.RestService.For<Services.ITentacleService>(Command!.ZServer!);
                        var screenInfo = (Command.Payload as JToken)?.ToObject<ScreenInfo>();

                        if (screenInfo != null)
                        {
                            await client.UpdateDisplaySetting(screenInfo);
                            logs.Add($"已请求设置操作系统屏幕 {screenInfo}");
                        }
                        else
                        {
                            logs.Add($"未读取到屏幕信息，无法设置操作系统屏幕");
                        }

                        await client.ReportKeepSessionLogs(logs);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("UpdateDisplaySetting EX:" + ex.ToString());
                    }
                    finally
                    {
                        Logging.Logger.Info($"UpdateDisplaySetting 结束");
                    }

                    break;

                default:

                    break;
            }
        }

        /// <summary>
        /// Returns the screen size read from the desktop device context with a scale factor, or
        /// null on any failure. Scale is the GDI width divided by WPF's PrimaryScreenWidth in
        /// device-independent units, for example 1920 / 1280 = 1.5.
        /// </summary>
        private static ScreenInfo? GetScreenInfo()
        {
            try
            {
                IntPtr hdc = IntPtr.Zero;

                var scale = 1.0;
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    try
                    {
                        Logging.Logger.Info($"GetScreenInfo intern 开始");

                        hdc = g.GetHdc();
                        var pixelWidthFactor = GetDeviceCaps(hdc, 118);
                        var pixelHeightFactor = GetDeviceCaps(hdc, 117);

                        scale = ((double)pixelWidthFactor / SystemParameters.PrimaryScreenWidth);

                        return new ScreenInfo
                        {
                            Width = pixelWidthFactor,
                            Height = pixelHeightFactor,
                            Scale = scale
                        };
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("GetScreenInfo intern EX:" + ex.ToString());
                        return null;
                    }
                    finally
                    {
                        Logging.Logger.Info($"GetScreenInfo intern 结束");
                        g.ReleaseHdc(hdc);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("GetScreenInfo EX:" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Runs tscon through cmd.exe to move this process's session to the console. It returns a
        /// log of the command, any exception, and the captured output and error text, and does not
        /// throw for failures inside the try.
        /// </summary>
        private static IList<string> DisconnectSession()
        {
            string windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // A 32-bit process on 64-bit Windows is redirected away from the native System32, so
            // Sysnative is used there to reach the native cmd.exe. Every other combination uses
            // System32 directly.
            string cmdPath = windir + @"\" + (Environment.Is64BitProcess || !Environment.Is64BitOperatingSystem ? "System32" : "Sysnative") + @"\cmd.exe";

            // The session id of this process selects the session tscon moves; for example, session
            // 2 gives "tscon.exe 2 /dest:console".
            int sessionId = Process.GetCurrentProcess().SessionId;
            var argument = $"tscon.exe {sessionId} /dest:console";
            Process p = new Process();
            ProcessStartInfo info = new ProcessStartInfo();
            var paths = new List<string>();

            info.LoadUserProfile = true;
            info.FileName = cmdPath;
            info.Arguments = "/C " + argument;
            info.UseShellExecute = false;
            info.RedirectStandardInput = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true; // hides cmd
            p.StartInfo = info;

            paths.Add("使用tscon方案断连...");
            paths.Add("执行命令" + argument);

            var outPut = string.Empty;
            var error = string.Empty;
            try
            {
                Logging.Logger.Info($"DisconnectSession 开始");
                p.Start();
                // Reading both streams to their end waits for them to close before WaitForExit,
                // which then allows the process up to 10 seconds.
                outPut = p.StandardOutput.ReadToEnd();
                error = p.StandardError.ReadToEnd();
                p.WaitForExit(10 * 1000);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error($"DisconnectSession EX:" + ex.ToString());
                paths.Add("使用tscon方案断连发生了错误!" + $"\r\n{ex}");
            }
            finally
            {
                Logging.Logger.Info($"DisconnectSession 结束");
                // Added in finally so the log always ends with both streams, which stay empty
                // strings when Start threw.
                paths.Add("[tscon] output: " + outPut);
                paths.Add("[tscon] error: " + error);
            }

            return paths;

        }

        /// <summary>
        /// Action names compared in ReactAsync; each value equals its constant's name.
        /// </summary>
        public class Commands
        {
            public const string ReportScreen = nameof(ReportScreen);
            public const string DisconnectSession = nameof(DisconnectSession);
        }
    }
}
