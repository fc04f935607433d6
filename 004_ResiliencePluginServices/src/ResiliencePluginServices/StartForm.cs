/*
 * Runs plugin loader calls on the UI thread of a hidden, disabled form and exposes them to IPC
 * clients. On Load the form loads the loader assembly, starts the pipe host with a
 * PluginIPCService wrapping this form, reports the started status, and, when a parent PID was
 * given, starts a thread that exits the process once that parent is gone. Each IExecuteMessageable
 * method except IsLoadSuccessed re-enters itself through Invoke when called off the UI thread, so
 * its loader calls run on that thread. pluginLoaderObject must be set before the IPC server
 * starts, because incoming requests use it directly.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CYVARO.RPA.IPC;
using CYVARO.RPA.Plugin.Core.Entities;
using CYVARO.RPA.PluginLoader;
using CYVARO.RPA.PluginProcess;
using CYVARO.RPA.PluginProcess.IPC;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;

namespace ResiliencePluginServices
{
    public partial class StartForm : Form, IExecuteMessageable
    {
        /// <summary>
        /// Guards StartForm_Load so setup runs once even if Load fires again; volatile so other
        /// threads see the update.
        /// </summary>
        private volatile bool IsInitialized = false;
        private IPCRequestWraper ipcCallWraper = new IPCRequestWraper();

        private Assembly loaderAssembly;
        /// <summary>
        /// Created only when a parent PID other than "Host" was passed.
        /// </summary>
        private Thread monitorThread;
        /// <summary>
        /// Null until LoadPluginAssemblyInfo runs; every interface method dereferences it.
        /// </summary>
        private PluginLoader pluginLoaderObject = null;
        /// <summary>
        /// Created once and reused by later StartIPCServer calls.
        /// </summary>
        private PipeHostService serviceHost;
        private StartConfigContext startConfig;

        public StartForm(StartConfigContext config)
        {
            NLogger.Default.Trace("准备启动Form");
            startConfig = config;
            InitializeComponent();
        }

        PluginIPCResult IExecuteMessageable.ConfigShareValue(PluginIPCShareValueRequest message)
        {
            if (InvokeRequired)
            {
                // Invoke runs the lambda on the UI thread and blocks until it returns; its object
                // result is cast back.
                return Invoke(new Func<PluginIPCResult>(() => 
                {
                    pluginLoaderObject.SetSharedVariable(message.JsonParam);
                    return new PluginIPCResult();
                })) as PluginIPCResult;
            }

            pluginLoaderObject.SetSharedVariable(message.JsonParam);
            return new PluginIPCResult();
        }

        PluginIPCResult IExecuteMessageable.ExecuteReceiveMessage(PluginIPCRequest message)
        {
            if (InvokeRequired)
            {
                // The cast is needed because the method is an explicit implementation; the call
                // re-enters on the UI thread, where InvokeRequired is false and the direct branch
                // runs.
                var execute = (IExecuteMessageable)(this);
                return Invoke(new Func<PluginIPCRequest, PluginIPCResult>(x => execute.ExecuteReceiveMessage(x)), message) as PluginIPCResult;
            }

            return new PluginIPCResult() { Result = pluginLoaderObject.Run(message.PluginName, message.Action, message.JsonParam) };
        }

        PluginIPCResult IExecuteMessageable.MTAExecuteReceiveMessage(PluginIPCRequest message)
        {
            if (InvokeRequired)
            {
                var execute = (IExecuteMessageable)(this);
                // Marshalled to the UI thread the same way as ExecuteReceiveMessage, and makes the
                // same loader call there.
                return Invoke(new Func<PluginIPCRequest, PluginIPCResult>(x => execute.MTAExecuteReceiveMessage(x)), message) as PluginIPCResult;
            }

            return new PluginIPCResult() { Result = pluginLoaderObject.Run(message.PluginName, message.Action, message.JsonParam) };
        }

        string IExecuteMessageable.InitializePlugin(string packagePath, string installDirPath)
        {
            if (InvokeRequired)
            {
                var execute = (IExecuteMessageable)(this);
                // Invoke returns object; ToString recovers the string and ?. keeps a null result
                // null.
                return Invoke(new Func<string, string, string>((x, y) => execute.InitializePlugin(x, y)), packagePath, installDirPath)?.ToString();
            }

            // The JSON round trip makes a separate copy, so setting PackagePath and InstallDirPath
            // for this call leaves the shared startConfig unchanged for later calls.
            StartConfigContext thisStartConfig = JsonConvert.DeserializeObject<StartConfigContext>(JsonConvert.SerializeObject(startConfig));
            thisStartConfig.PackagePath = packagePath;
            thisStartConfig.InstallDirPath = installDirPath;
            return InitializePlugin(thisStartConfig);
        }

        bool IExecuteMessageable.IsLoadSuccessed()
        {
            // Read on the caller's thread, without Invoke.
            var result = pluginLoaderObject.IsInitialized;
            return result;
        }

        private string InitializePlugin(StartConfigContext config)
        {
            NLogger.Default.Trace($"开始获取初始化方法并且初始化，初始化PackagePath={config.PackagePath}");

            var result = pluginLoaderObject.Init(config.PackagePath,config.InstallDirPath); 

            NLogger.Default.Info("完成获取初始化方法和初始化");

            // Polls IsInitialized every 50 ms: the index runs from 0 to 30000 / 50 = 600, so up to
            // 601 checks and about 30 s of sleeping. Init's result is returned whether or not
            // initialization finished in time, and on the interface path this wait blocks the UI
            // thread.
            var recheckIdx = 0;
            var perTimespan = 50;
            var maxTimespan = 30000;
            while (recheckIdx <= maxTimespan / perTimespan)
            {
                NLogger.Default.Trace($"检查初始化是否完成...Idx={recheckIdx}");
                if (pluginLoaderObject.IsInitialized)
                {
                    NLogger.Default.Info($"检查初始化已经完成！Idx={recheckIdx}");
                    break;
                }

                recheckIdx++;

                Thread.Sleep(perTimespan);
            }

            return result?.ToString();
        }

        private void LoadPluginAssemblyInfo(StartConfigContext config)
        {
            NLogger.Default.Trace($"开始加载PluginLoader，Path={config.PluginLoaderPath}");
            // Setting CodeBase loads the assembly from the given path rather than by display name.
            loaderAssembly = System.Reflection.Assembly.Load(new AssemblyName
            {
                CodeBase = config.PluginLoaderPath
            });
            NLogger.Default.Info($"完成加载PluginLoader");

            NLogger.Default.Trace("开始创建Loader实列");
            // CreateInstance looks up the type by full name and calls its parameterless
            // constructor; the as-cast yields null if the created object is not a PluginLoader.
            pluginLoaderObject = loaderAssembly.CreateInstance("CYVARO.RPA.PluginLoader.PluginLoader") as PluginLoader;
            NLogger.Default.Info("完成创建Loader实列");

            pluginLoaderObject.SetIsReStart(config.IsReStart);
            NLogger.Default.Info($"设置 IsReStart = {config.IsReStart}");
        }

        private void LoadPluginLoader(StartConfigContext config)
        {
            LoadPluginAssemblyInfo(config);
        }

        private void RunValidateCallerProcess(int processId)
        {
            // Checks the parent every MonitorTimespan; GetProcessById throws once the PID no
            // longer names a running process, and the catch exits with code 500.
            monitorThread = new Thread(new ParameterizedThreadStart((obj) =>
            {
                var processIdValue = (int)obj;
                while (true)
                {
                    try
                    {
                        System.Diagnostics.Process.GetProcessById(processIdValue);
                        Thread.Sleep(startConfig.MonitorTimespan);
                    }
                    catch
                    {
                        NLogger.Default.Error($"父进程[{processIdValue}]不存在，服务自动退出！");
                        Environment.Exit(500);

                        break;
                    }
                }
            }))
            {
                // Background, so this thread never keeps the process alive by itself.
                Name = "[RPA Parent process checker]",
                IsBackground = true
            };
            monitorThread.Start(processId);
        }

        private void StartForm_Load(object sender, EventArgs e)
        {
            // Moved off-screen first so the window does not flash into view before Hide runs.
            Location = new Point(-1000, -1000);

            NLogger.Default.Trace("Form进入加载");

            if (!IsInitialized)
            {
                // The loader must exist before StartIPCServer, since requests reaching the host
                // call it directly.
                LoadPluginLoader(startConfig); 
                StartIPCServer(); 
                var startStatusResult = ipcCallWraper.UpdateIPCStartedStatus(3);
                NLogger.Default.Info("同步IPC启动状态：" + startStatusResult);
                if (startConfig.ParentProcessorPID != "Host")
                {
                    NLogger.Default.Info("启动自检线程，用于父进程退出关联自动退出！");
                    // int.Parse throws on a non-numeric PID, and the exception escapes Load.
                    RunValidateCallerProcess(int.Parse(startConfig.ParentProcessorPID));
                }

                IsInitialized = true;
            }

            // The form stays hidden; its message loop keeps running and serves the Invoke calls
            // from IPC threads.
            Hide();
        }

        private void StartIPCServer()
        {
            try
            {
                NLogger.Default.Info("准备启动IPC服务器");
                NLogger.Default.Info("启动上下文:" + JsonConvert.SerializeObject(startConfig));
                // Reused if already created, so a repeated call starts hosting again on the same
                // instance.
                if (serviceHost == null)
                {
                    serviceHost = new PipeHostService(startConfig);
                }
                
                serviceHost.StartHostService(new PluginIPCService(this));

                NLogger.Default.Info("启动IPC服务器成功");
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("启动IPC服务器失败", ex);
                // Rethrown after logging so the failure escapes StartForm_Load, skipping the
                // status update and IsInitialized = true.
                throw;
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Clears WS_EX_APPWINDOW (0x40000) and sets WS_EX_TOOLWINDOW (0x80), keeping the
                // window out of the taskbar and the Alt+Tab list.
                cp.ExStyle &= ~0x40000;
                cp.ExStyle |= 0x80;
                return cp;
            }
        }
    }
}
