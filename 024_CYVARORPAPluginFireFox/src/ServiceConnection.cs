/*
 * Sends JSON commands to a Firefox-side net.pipe service, opening a fresh ClientGenerator client
 * for each probe and each request. IsConnected polls the service until it answers or the retries
 * run out. Send wraps the command in a PipeRequest, waits for the reply with a per-call timeout
 * and turns the reply JSON into a PipeResponse, returning null on any failure. Start and Stop do
 * nothing here.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Config;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace CYVARO.RPA.Plugin.FireFox
{
    public class ServiceConnection : IBrowserConnection
    {
        public ServiceConnection(string pipeName)
        {
            this.pipeName = pipeName;
        }

        /// <summary>
        /// Full service address given to ClientGenerator, such as the net.pipe address built by
        /// ServiceConnectionFactory.
        /// </summary>
        private readonly string pipeName;

        public bool IsConnected
        {
            get
            {
                // Retries every 200 ms, up to 8 times (i goes 0, 200, ... 1400). The getter can
                // therefore block for about 1.6 s plus call time before returning false. The
                // logged attempt number is i / 200, running from 0 to 7.
                for (int i = 0; i < 1600;)
                {
                    try
                    {
                        NLogger.Default.Info("Pending Connection Chrome ServiceHost:" + (i / 200));
                        var pipeConn = pipeName;
                        using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(PipeConfig.DefaultPipe, pipeConn))
                        {
                            client.Service.Pending();
                        }
                        return true;
                    }
                    catch
                    {
                        i = i + 200;
                        System.Threading.Thread.Sleep(200);
                    }
                }

                return false;
            }
            // Assignments are ignored; the value is always computed by polling.
            set
            {

            }
        }

        public PipeResponse PipeResponse { get; }

        public PipeResponse Send(string command, object @params, int timeout = 10000)
        {
            try
            {
                var pipeConn = pipeName;
                var request = new PipeRequest();
                request.Method = command;
                request.Params = JsonHelper.JsonDesByNewtonJson(@params.ToString()) as JObject;
                string msg = GetSubmitString(request);
                IResponseResult response = null;

                // Serializes calls on the same instance, so one request finishes on its channel
                // before the next one starts.
                lock (this)
                {
                    PipeConfig pipeConfig = new PipeConfig
                    {
                        CloseTimeout = PipeConfig.DefaultPipe.CloseTimeout,
                        MaxBufferPoolSize = PipeConfig.DefaultPipe.MaxBufferPoolSize,
                        MaxBufferSize = PipeConfig.DefaultPipe.MaxBufferSize,
                        MaxConnections = PipeConfig.DefaultPipe.MaxConnections,
                        MaxReceivedMessageSize = PipeConfig.DefaultPipe.MaxReceivedMessageSize,
                        OpenTimeout = PipeConfig.DefaultPipe.OpenTimeout,
                        ReceiveTimeout = new TimeSpan(0, 0, 0, 0, timeout),
                        SendTimeout = PipeConfig.DefaultPipe.SendTimeout,
                        TransactionFlow = PipeConfig.DefaultPipe.TransactionFlow,
                        TransactionProtocol = PipeConfig.DefaultPipe.TransactionProtocol,
                        TransferMode = PipeConfig.DefaultPipe.TransferMode
                    };

                    using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(pipeConfig, pipeConn))
                    {
                        (client.Service as System.ServiceModel.IContextChannel).OperationTimeout = new TimeSpan(0, 0, 0, 0, timeout);
                        RequestParams requestP = new RequestParams
                        {
                            Parameters = msg
                        };
                        response = client.Service.Request(requestP);
                    }
                }

                // A missing or empty reply throws IOException. The catch below turns it, like any
                // other failure, into null, so callers must check for null.
                if (response != null && !string.IsNullOrEmpty(response.Result))
                {
                    return JsonConvert.DeserializeObject<PipeResponse>(response.Result);
                }
                else
                {
                    throw new IOException("The remote host has alreay repled,but the content is empty!");
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        public void Start() { }
        public void Stop() { }

        private string GetSubmitString(PipeRequest obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
