/*
 * Static client calls for a named-pipe IPC server. Pending probes whether a server answers on a
 * pipe, Send builds a one-call proxy and forwards an action name and data as a request, and SendBy
 * first resolves the pipe name from MemoryCache.Default by a key. Each call copies the default
 * async pipe settings into a fresh config, replaces the send timeout with the caller's
 * milliseconds, and lifts the size limits to Int32.MaxValue to match the limits the host sets.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Builder;
using CYVARO.RPA.IPC.Config;
using System;
using System.Runtime.Caching;

namespace CYVARO.RPA.Core.IPCExtension
{
    /// <summary>
    /// IPC操作客户端
    /// </summary>
    public static class IPCClient
    {
        /// <summary>
        /// 判断目标操作对象是否存在
        /// </summary>
        /// <param name="pipeName"></param>
        /// <param name="timeout"></param>
        public static bool Pending(string pipeName,int timeout=3000)
        {
            // A probe needs a pipe name, and only its absence throws; every failure after this
            // point becomes false.
            if(string.IsNullOrEmpty(pipeName)) throw new ArgumentException("管道名称不能为Null或者为空！");
            IServiceConfig config = PipeConfig.DefaultPipeAsync;
            PipeConfig ipcConfig= new PipeConfig
            {
                CloseTimeout = config.CloseTimeout,
                OpenTimeout = config.OpenTimeout,
                SendTimeout = new TimeSpan(0,0,0,0,timeout),
                ReceiveTimeout = config.ReceiveTimeout,
                TransferMode = config.TransferMode,
                TransactionFlow = config.TransactionFlow,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                MaxConnections = config.MaxConnections,
                MaxReceivedMessageSize = Int32.MaxValue,
                TransactionProtocol = config.TransactionProtocol
            };
            try
            {
                using (var proxy = ClientGenerator.Instance.Generate<IMessageExchange>(ipcConfig, pipeName))
                {
                    proxy.Service.Pending();
                    return true;
                }
            }
            catch
            {
                // Any failure to create the proxy or make the call, such as no server listening or
                // the timeout running out, is reported as false instead of being thrown.
                return false;
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        public static IResponseResult Send(string pipeName, string action, string data, int sendTimeout)
        {
            // Data must be non-empty, which matches the server-side check on Parameters; action is
            // not checked here.
            if(string.IsNullOrEmpty(pipeName)) throw new ArgumentException("管道名称不能为Null或者为空！");
            if(string.IsNullOrEmpty(data)) throw new ArgumentException("发送数据不能为空！");
            IServiceConfig config = PipeConfig.DefaultPipeAsync;
            // SendTimeout follows sendTimeout, in milliseconds, and bounds how long the call may
            // wait.
            PipeConfig ipcConfig = new PipeConfig
            {
                CloseTimeout = config.CloseTimeout,
                OpenTimeout = config.OpenTimeout,
                SendTimeout = new TimeSpan(0,0,0,0,sendTimeout),
                ReceiveTimeout = config.ReceiveTimeout,
                TransferMode = config.TransferMode,
                TransactionFlow = config.TransactionFlow,
                MaxBufferPoolSize = Int32.MaxValue,
                MaxBufferSize = Int32.MaxValue,
                MaxConnections = config.MaxConnections,
                MaxReceivedMessageSize = Int32.MaxValue,
                TransactionProtocol = config.TransactionProtocol
            };
            // The proxy lives only for this one request and is disposed when the call returns or
            // throws; exceptions from the call are not caught here.
            using (var proxy = ClientGenerator.Instance.Generate<IMessageExchange>(ipcConfig, pipeName))
            {
                //请求通讯
                var request = new RequestActionParams
                {
                    Action = action,
                    Parameters = data
                };
                return proxy.Service.Request(request);
            }
        }

        /// <summary>
        /// 发送消息：最大超时时间
        /// </summary>
        public static IResponseResult Send(string pipeName, string action, string data)
        {
            // Int32.MaxValue stands for the largest timeout, in milliseconds, passed to the
            // overload it calls.
            return Send(pipeName, action, data, Int32.MaxValue);
        }

        /// <summary>
        /// 根据约定的key来发送通讯消息
        /// </summary>
        /// <param name="storeKey"></param>
        /// <param name="action"></param>
        /// <param name="data"></param>
        /// <param name="sendTimeout"></param>
        public static IResponseResult SendBy(string storeKey, string action, string data, int sendTimeout)
        {
            // A missing key or a non-string cached value yields null, which Send then rejects with
            // ArgumentException.
            var pipeName = MemoryCache.Default.Get(storeKey) as string;
            return Send(pipeName, action, data, sendTimeout);
        }
    }
}
