using System;
using System.Collections.Generic;
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Builder;
using CYVARO.RPA.IPC.Config;
using ResiliencePluginServices;

namespace CYVARO.RPA.PluginProcess.IPC
{
    /// <summary>
    /// Serves IMessageExchange on this process's pipe (StartConfigContext.PipeName).
    /// </summary>
    internal class PipeHostService : IDisposable
    {
        private readonly StartConfigContext config;
        private IServer server;

        public PipeHostService(StartConfigContext config)
        {
            this.config = config;
        }

        public void StartHostService(IMessageExchange service)
        {
            PipeConfig pipeConfig = PipeConfig.DefaultPipeAsync as PipeConfig;
            pipeConfig.MaxBufferPoolSize = Int32.MaxValue;
            pipeConfig.MaxBufferSize = Int32.MaxValue;
            pipeConfig.MaxReceivedMessageSize = Int32.MaxValue;
            var builder = new PipeServerBuilder(pipeConfig, config.PipeName, new List<Type> { typeof(IMessageExchange) }, service);
            server = ServerGenerator.Instance.Generate(builder);
            server.Open();
        }

        public void CloseHostService()
        {
            try
            {
                server?.Close();
            }
            catch (Exception)
            {
            }
            server = null;
        }

        public void Dispose()
        {
            CloseHostService();
        }
    }
}
