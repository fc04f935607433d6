/*
 * Chooses how to reach the browser process with a given PID. It first probes the service pipe
 * through ServiceConnection. If that fails, it polls up to ten rounds: a raw named pipe that
 * accepts a connection gives a PipeBrowserConnection, and otherwise a service pipe that answers
 * late gives the ServiceConnection. After ten rounds with no answer it falls back to a new
 * PipeBrowserConnection. The static constructor creates the single shared instance.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Config;
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Pipes;
using System.Linq;
using Transport;

namespace CYVARO.RPA.Plugin.Chrome
{
    public class ServiceConnectionFactory
    {
        /// <summary>
        /// 单实例
        /// </summary>
        /// <value></value>
        public static ServiceConnectionFactory Instance { get; private set; }
        static ServiceConnectionFactory()
        {
            Instance = new ServiceConnectionFactory();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        private ServiceConnectionFactory()
        {
        }
        /// <summary>
        /// 根据PID获取管道连接
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IBrowserConnection GetConnection(int pid)
        {
            // Both kinds of pipe share one name: for pid 1234 it is Service.ClientName followed by
            // "1234". The service address puts the default pipe base address in front of it.
            var pipeName = $@"{Service.ClientName}{pid}";
            var serverName = string.Concat(PipeConfig.DefaultPipe.BasePipeAddress(), pipeName);
            var connection = new ServiceConnection(serverName);
            if (connection.IsConnected)
            {
                NLogger.Default.Info("服务端管道可用,设置IsConnected=True");
                return connection;
            }
            else
            {
                NLogger.Default.Info("服务端管道不可用，尝试新建chrome管道");
            }
            // Each round costs at most the 200 ms connect wait of Check plus one Check2 probe.
            // There is no pause between rounds.
            for (var i = 0; i < 10; i++)
            {
                //兼容chrome管道并存场景 而且能够连接上
                if (Check(pipeName, NamedPipeDef.PipeServer, 200))
                {
                    // The probe stream has already been disposed, and this connection is returned
                    // without Start being called on it.
                    return new PipeBrowserConnection(pipeName);
                }
                //兼容chrome进程已经关闭 还需要等待服务端进程管道关闭
                if (Check2(serverName))
                {
                    return connection;
                }
            }
            NLogger.Default.Info("chrome管道模式新建管道");
            // Reached after ten rounds in which neither pipe answered, so the caller gets a pipe
            // connection that may not be connected yet.
            return new PipeBrowserConnection(pipeName);
        }
        /// <summary>
        /// 检查连接是否真实连上
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool Check(string pipeName, string pipeServer, int timeOut)
        {
            try
            {
                using (var pipeStream = new NamedPipeClientStream(pipeServer, pipeName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous))
                {
                    // Connect throws when the server pipe does not accept within timeOut
                    // milliseconds, and the catch turns that into false. The stream is disposed
                    // either way, so this only tests whether the pipe is reachable.
                    pipeStream.Connect(timeOut);
                    if (pipeStream.IsConnected)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                //nothing
            }
            return false;
        }
        /// <summary>
        /// 检查服务端管道是否可用
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool Check2(string serverName)
        {
            try
            {
                var ncpUrl = serverName;
                // This is a single attempt of the probe that ServiceConnection.IsConnected
                // retries, so it returns after one try instead of waiting up to 1.6 s.
                using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(PipeConfig.DefaultPipe, ncpUrl))
                {
                    client.Service.Pending();
                }
                return true;
            }
            catch
            {
                //nothing
            }
            return false;
        }
    }
}
