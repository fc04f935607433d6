/*
 * Starts a hidden WinForms process that loads a plugin loader and serves it over IPC. Main
 * attaches to the parent's console and hands the arguments to CommandLineUtils, which binds them
 * to the properties below and then calls OnExecute. OnExecute builds a StartConfigContext, caches
 * the parent pipe name, validates the config and runs StartForm until it closes. Any exception
 * escaping this path is logged and ends the process with exit code 400.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Caching;
using System.Runtime.InteropServices;
using CYVARO.RPA.WinAutomation.CommonUtility;
using McMaster.Extensions.CommandLineUtils;

namespace ResiliencePluginServices
{

    [Command(Name = "CYVARO.RPA.PluginProcess",
        Description = "\r\n底层能力弹性服务",
        ExtendedHelpText = "\r\n    本服务使用注意事项:\r\n    此服务主要用于建立底层非托管资源访问管理进程，使用时必须传入正确的PluginLoader路径，\r\n    以及父进程的PID，如果PID为空则默认ParentPID为Host不进\r\n    行自动检查。如果ParentPID关键的进程不存在，则会抛错，程序无法执行。本程序将会对传入\r\n    参数进行校验，如果校验失败将会抛错，无法执行。")]
    [HelpOption("-?|-h|--help")]
    internal class Program
    {

        /// <summary>
        /// Passing -1 to AttachConsole attaches to the parent process's console, so output shows
        /// there when launched from one.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1; 

        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);

        [Required(ErrorMessage = "PluginLoaderPath 必须设置，该参数Index=0")]
        [Argument(0, Description = "[必填]插件加载器加载地址，主要指的是II.RPA.PluginLoader.dll路径，必须传入正确参数")]
        public string PluginLoaderPath { get; set; } = "CYVARO.RPA.PluginLoader.dll";

        /// <summary>
        /// The default "Host" turns off the parent-process monitor in StartForm; any other value is
        /// later parsed as an integer PID.
        /// </summary>
        [Option("-p|--parentpid", Description = "父进程PID，必须传入正确参数，用于程序监控自退出")]
        public string ParentProcessorPID { get; set; } = "Host";

        [Option("-r|--restart", Description = "是否为重启")]
        public string IsReStart { get; set; } = "false";

        [Option("-c|--client", Description = "调用方类型,用于区分日志等")]
        public ClientType ClientType { get; set; }

        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                AttachConsole(ATTACH_PARENT_PROCESS);
                CommandLineApplication.Execute<Program>(args);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("进程发生错误", ex);

                Environment.Exit(400);
            }
        }

        private void OnExecute()
        {
            // bool.TryParse accepts "true" or "false" in any letter case; any other text, such as
            // "yes" or "1", gives IsReStart = false.
            StartConfigContext config = new StartConfigContext
            {
                ClientType = ClientType,
                ParentProcessorPID = ParentProcessorPID,
                PluginLoaderPath = PluginLoaderPath,
                IsReStart = bool.TryParse(IsReStart, out var isReStart) ? isReStart : false
            };

            // The pipe name ends with the parent PID, so PID 1234 gives "..._1234" and the default
            // gives "..._Host"; it is cached before validation runs.
            MemoryCache.Default.Add("ParentPipeName", $"net.pipe://localhost/SZ_ResilienceGrpc/5F924192070C4EC78E782A90049207DF_{config.ParentProcessorPID}", new CacheItemPolicy(), null);
            ContextValidator.Validate(config);

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks on the form's message loop until the form closes.
            System.Windows.Forms.Application.Run(new StartForm(config));
        }
    }
}
