/*
 * Runs console commands against a remote address and port to open or close a channel, reading each
 * command's text output to decide the outcome. Open and Close each validate the address and
 * channel, build the command strings, and run them in sequence through CMDShelling. They judge
 * each step by searching the lowercased output for "numspec" or "success". The result is returned
 * as a JSON-serialized JMessage whose status drops to 0 only on rejected input or an exception.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA
{
    public class NetworkUsbSDK
    {
        public string Open(string ipAddress, int port, string channel)
        {
            JMessage jMessage = new JMessage
                                    {
                                        status = 1
                                    };
            // Validation runs before any command is built because these values are spliced into a
            // cmd.exe command line; port is an int and needs no check.
            if (!IsSafeArgument(ipAddress) || !IsSafeArgument(channel))
            {
                jMessage.status = 0;
                jMessage.message = "参数包含非法字符";
                return JsonHelper.JsonByNewtonJson(jMessage);
            }
            string consoleOutput = "";
            try
            {
                string topCommand = $"top /r {ipAddress} {port}";
                string setPortCommand = $"setport /r {ipAddress} {port} /port {channel}";

                // Default info that stays in the reply whenever either command's output lacks the
                // expected word, while status remains 1, so callers must read info rather than
                // status to tell whether the port opened.
                jMessage.info = "端口已经在使用";

                // The top query runs first; only output containing "numspec" in any case (e.g.
                // "NumSpec: 0") lets setport run.
                consoleOutput = CMDShelling(topCommand);
                // Open pauses two seconds between the query and setport; Close has no such pause.
                Thread.Sleep(2000);
                if (consoleOutput.ToLower().Contains("numspec"))
                {
                    consoleOutput = CMDShelling(setPortCommand);
                    // Success is judged only by the substring "success" appearing anywhere in the
                    // output.
                    if (consoleOutput.ToLower().Contains("success"))
                    {
                        jMessage.info = "端口开启成功";
                    }
                    else
                    {
                        NLogger.Default.Error(consoleOutput);
                    }
                }
                else
                {
                    NLogger.Default.Error(consoleOutput);
                }
            }
            catch (Exception ex)
            {
                // After validation, an exception, including one rethrown from CMDShelling, is the
                // only path that sets status to 0.
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }

            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        private static bool IsSafeArgument(string value)
        {
            return value == null || Regex.IsMatch(value, @"^[\w.\-:]*$");
        }

        /// <summary>
        /// Runs the line through "cmd.exe /c" with stdout captured and no window, waits at most two
        /// seconds for exit, then ReadToEnd still blocks until the process closes its output;
        /// returns an empty string if Start reports false.
        /// </summary>
        private string CMDShelling(string line)
        {
            string consoleOutput = "";
            Process process = new Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = @"cmd.exe";
            processStartInfo.Arguments = "/c " + line;
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardInput = false;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.CreateNoWindow = true;
            process.StartInfo = processStartInfo;

            try
            {
                if (process.Start())
                {
                    process.WaitForExit(2000);
                    consoleOutput = process.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return consoleOutput;
        }

        public string Close(string ipAddress, int port, string channel)
        {
            JMessage jMessage = new JMessage
                {
                    status=1
                };
            if (!IsSafeArgument(ipAddress) || !IsSafeArgument(channel))
            {
                jMessage.status = 0;
                jMessage.message = "参数包含非法字符";
                return JsonHelper.JsonByNewtonJson(jMessage);
            }
            string consoleOutput = "";
            try
            {
                string topCommand = $"top /r {ipAddress} {port}";
                string cusPortCommand = $"cusport /r {ipAddress} {port} /port {channel}";

                jMessage.info = "端口已经在使用";
                // Close runs the steps in the reverse order of Open: cusport first, and only if
                // its output contains "success" is top queried, expecting "numspec" to confirm the
                // release.
                consoleOutput = CMDShelling(cusPortCommand);
                if (consoleOutput.ToLower().Contains("success"))
                {
                    consoleOutput = CMDShelling(topCommand);
                    if (consoleOutput.ToLower().Contains("numspec"))
                    {
                        jMessage.info = "端口关闭成功";
                    }
                    else
                    {
                        NLogger.Default.Error(consoleOutput);
                    }
                }
                else
                {
                    NLogger.Default.Error(consoleOutput);
                }
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }

            return JsonHelper.JsonByNewtonJson(jMessage);
        }
    }
}
