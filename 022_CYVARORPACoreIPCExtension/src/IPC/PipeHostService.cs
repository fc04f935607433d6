/*
 * Hosts one named-pipe server for a given pipe name. StartHostService builds it from the default
 * async pipe settings, raises the buffer and message-size limits to Int32.MaxValue, exposes the
 * supplied IMessageExchange instance under that contract, and opens it. CloseHostService and
 * Dispose tear it down, and the server field is the only state these methods share.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Builder;
using CYVARO.RPA.IPC.Config;
using System;
using System.Collections.Generic;

namespace CYVARO.RPA.Core.IPCExtension.IPC
{
    /// <summary>
    /// IPC 服务终端
    /// </summary>
    internal class PipeHostService : IDisposable
    {
        private string pipeName;
        private IServer server;
        public PipeHostService(string pipeName)
        {
            this.pipeName = pipeName;
        }
        /// <summary>
        /// 释放服务
        /// </summary>
        public void CloseHostService()
        {
            // Errors from Close are swallowed and the field is cleared either way, so calling this
            // again, or after a failed close, does nothing.
            if (server != null)
            {
                try
                {
                    server.Close();
                }
                catch (Exception)
                {
                }
                server = null;
            }
        }

        public void Dispose()
        {
            CloseHostService();
        }
        /// <summary>
        /// 开启服务
        /// </summary>
        /// <param name="service"></param>
        public void StartHostService(IMessageExchange service)
        {
            PipeConfig config = PipeConfig.DefaultPipeAsync as PipeConfig;
            config.MaxBufferPoolSize = Int32.MaxValue;
            config.MaxBufferSize = Int32.MaxValue;
            config.MaxReceivedMessageSize = Int32.MaxValue;
            PipeServerBuilder builder = new PipeServerBuilder(config
                , pipeName
                , new List<Type> { typeof(IMessageExchange) }
                , service);
            server = ServerGenerator.Instance.Generate(builder);
            server.Open();
        }
    }
}
