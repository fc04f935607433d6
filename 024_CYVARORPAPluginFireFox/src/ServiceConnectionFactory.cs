/*
 * Chooses how to reach the Firefox-side service for a given process id. GetConnection builds a
 * per-pid pipe name and net.pipe address and first polls the service through
 * ServiceConnection.IsConnected. If that fails, it alternates probes of the raw named pipe and the
 * service. When nothing answers, it falls back to a FireFoxConnection on the raw pipe. The single
 * instance is created in the static constructor.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Config;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.IO.Pipes;

namespace CYVARO.RPA.Plugin.FireFox
{
    public class ServiceConnectionFactory
    {

        public static ServiceConnectionFactory Instance { get; private set; }

        static ServiceConnectionFactory()
        {
            Instance = new ServiceConnectionFactory();
        }

        private ServiceConnectionFactory()
        {
        }

        public IBrowserConnection GetConnection(int pid)
        {
            // The pid suffix gives each browser process its own name. That name serves both as the
            // raw pipe name and as the last segment of the service address.
            var suffix = pid;
            string pipeNameEx = String.Format("66819f50ea4d7ec659d7013416a623f1fd8ca6da_{0}", suffix);
            string serviceAddress = "net.pipe://localhost/SZ_RPAService/" + pipeNameEx;
            var serviceConnection = new ServiceConnection(serviceAddress);
            if (serviceConnection.IsConnected)
            {
                NLogger.Default.Info("Generate Chrome connection with ServiceHost.");
                return serviceConnection;
            }

            NLogger.Default.Info("Generate Chrome connection with OldPipeWraper.");
            // Runs up to 10 rounds. Each round waits up to 200 ms on the raw pipe, then makes one
            // service probe; the raw pipe wins when both would answer.
            for (int i = 0; i < 10; i++)
            {
                if (IsOldPipeConnected(pipeNameEx, ".", 200))
                {
                    return new FireFoxConnection(pipeNameEx);
                }
                if (IsNewPipeConnected(serviceAddress))
                {
                    return serviceConnection;
                }
            }

            NLogger.Default.Info("Cannot generate valid connection and use OldPipeWraper.");
            // When no probe succeeds, a raw-pipe connection is still returned, so callers never
            // get null from this method.
            return new FireFoxConnection(pipeNameEx);
        }


        /// <summary>
        /// Any exception, including a connect timeout, yields false, and the probe client is
        /// disposed right after the check.
        /// </summary>
        private bool IsOldPipeConnected(string pipeName, string serverName, int timeout)
        {
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(serverName, pipeName,
               PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous))
                {
                    pipeClient.Connect(timeout);
                    if (pipeClient.IsConnected)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Makes one Pending call on a fresh client: success means the service answered, and any
        /// exception means false.
        /// </summary>
        private bool IsNewPipeConnected(string pipeAddress)
        {
            try
            {
                var pipeConn = pipeAddress;
                using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(PipeConfig.DefaultPipe, pipeConn))
                {
                    client.Service.Pending();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
