/*
 * Sets up the server side of the pipe IPC. IPCServer picks a pipe name, either the caller's or one
 * built by StartConfigContext from the current process id, and Start hosts a PluginIPCService
 * wrapping the caller's IActionService on that pipe. Clients reach it through IPCClient with the
 * same name, which PipeName exposes. Close and Dispose only stop the host; the name and the
 * callback stay set.
 */
using CYVARO.RPA.Core.IPCExtension.IPC;
using System;
using System.Diagnostics;

namespace CYVARO.RPA.Core.IPCExtension
{
    /// <summary>
    /// 管道通讯启动配置类
    /// </summary>
    public class StartConfigContext
    {
        /// <summary>
        /// 服务用唯一的保证不重复的一个guid 有进程id
        /// </summary>
        public const string PipeNameRoot = @"net.pipe://localhost/SZ_ResilienceGrpc/5F924192070C4EC78E782A90049207DF_{0}";

        /// <summary>
        /// 默认管道名称
        /// </summary>
        public string DefaultPipeName => string.Format(PipeNameRoot, Process.GetCurrentProcess().Id);
    }
    /// <summary>
    /// IPC服务端
    /// </summary>
    public class IPCServer:IDisposable
    {
        private IActionService callBackService;
        private string currentPipeName;
        private PipeHostService serviceHost;
        private StartConfigContext startConfig;

        public IPCServer(IActionService callBackService):this(callBackService, null)
        {
        }
        public IPCServer(IActionService callBackService, string pipeName)
        {
            if (callBackService == null)
                throw new NullReferenceException("回调服务不能为空！");
            startConfig = new StartConfigContext();
            this.callBackService = callBackService;
            if(!string.IsNullOrEmpty(pipeName))
            {
                currentPipeName = pipeName;
                return;
            }
            // A null or empty pipeName falls back to the default name. For example, for process id
            // 4321 the root's {0} placeholder is replaced with 4321, so each running process gets
            // its own pipe.
            currentPipeName = startConfig.DefaultPipeName;
        }

        /// <summary>
        /// 管道名称
        /// </summary>
        public string PipeName => currentPipeName;
        
        public void Close()
        {
            // Does nothing if Start was never called, since serviceHost is still null.
            serviceHost?.CloseHostService();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// 开启服务
        /// </summary>
        public void Start()
        {
            try
            {
                if(serviceHost==null)
                    serviceHost = new PipeHostService(currentPipeName);
                serviceHost.StartHostService(new PluginIPCService(this.callBackService));
            }
            catch
            {
                throw;
            }
        }
    }
}
