/*
 * Provides a second kind of connection to the browser host, a service client over a named-pipe
 * address. It also provides a factory that, given a browser process id, picks between this
 * connection and the named-pipe EdgeConnection. ServiceConnection checks that the host is
 * reachable with Pending calls and sends each request as JSON through a new client under a lock.
 * The factory tries the service first, then alternates checks of the plain pipe and the service.
 * If neither answers, it falls back to an EdgeConnection whose connection has not been confirmed.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Config;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceModel;
using System.Threading;

namespace CYVARO.RPA.Plugin.Edge
{
    public class ServiceConnection : IBrowserConnection
    {
        private readonly string pipeName;
        public ServiceConnection(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    var errorTimeOut = 0;
                    // Makes up to eight Pending attempts 200 ms apart (errorTimeOut 0, 200, ...
                    // 1400), so a host that never answers costs about 1.6 s. The log shows the
                    // attempt index.
                    while (errorTimeOut < 1600)
                    {
                        try
                        {
                            NLogger.Default.Info($"Pending Connection Chrome ServiceHost:{errorTimeOut / 200}");

                            using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(PipeConfig.DefaultPipe, pipeName))
                            {
                                client.Service.Pending();
                            }

                            return true;
                        }
                        catch
                        {
                            errorTimeOut += 200;
                            Thread.Sleep(200);
                            continue;
                        }
                    }

                    return false;
                }
                catch
                {
                    return false;
                }
            }

            // Assignments are ignored; every read checks the host again.
            set
            {
            }
        }

        /// <summary>
        /// It has no setter, so it stays null. Send returns its reply directly instead.
        /// </summary>
        public PipeResponse PipeResponse { get; }

        public PipeResponse Send(string command, object @params, int timeout = 10 * 1000)
        {
            try
            {
                var pipeAddress = pipeName;
                var obj = new PipeRequest();
                obj.Method = command;
                obj.Params = (Newtonsoft.Json.Linq.JObject)JsonHelper.JsonDesByNewtonJson(@params.ToString());

                string parameters = GetSubmitString(obj);

                IResponseResult response = null;
                // Requests on this instance run one at a time, and each request opens and disposes
                // its own client.
                lock (this)
                {
                    var defaultConfig = PipeConfig.DefaultPipe;
                    var transferTimeoutConfig = new PipeConfig
                    {
                        CloseTimeout = defaultConfig.CloseTimeout,
                        MaxBufferPoolSize = defaultConfig.MaxBufferPoolSize,
                        MaxBufferSize = defaultConfig.MaxBufferSize,
                        MaxConnections = defaultConfig.MaxConnections,
                        MaxReceivedMessageSize = defaultConfig.MaxReceivedMessageSize,
                        OpenTimeout = defaultConfig.OpenTimeout,
                        ReceiveTimeout = new TimeSpan(0, 0, 0, 0, timeout),
                        SendTimeout = defaultConfig.SendTimeout,
                        TransactionFlow = defaultConfig.TransactionFlow,
                        TransactionProtocol = defaultConfig.TransactionProtocol,
                        TransferMode = defaultConfig.TransferMode
                    };

                    using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(defaultConfig, pipeAddress))
                    {
                        //设置传输超时
                        (client.Service as IContextChannel).OperationTimeout = new TimeSpan(0, 0, 0, 0, timeout);
                        var request = new RequestParams()
                        {
                            Parameters = parameters
                        };
                        response = client.Service.Request(request);
                    }
                }

                // A missing or empty result becomes an IOException, which the catch below turns
                // into null like every other failure.
                if (response != null && !string.IsNullOrEmpty(response.Result))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PipeResponse>(response.Result);
                }
                else
                {
                    throw new IOException($"The remote host has alreay repled,but the content is empty!");
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// There is nothing to start or stop, because each check and each Send opens its own
        /// short-lived client.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        private string GetSubmitString(PipeRequest obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }

    public class ServiceConnectionFactory
    {
        /// <summary>
        /// The static constructor creates the single shared instance, and the private constructor
        /// keeps other code from creating more.
        /// </summary>
        static ServiceConnectionFactory()
        {
            Instance = new ServiceConnectionFactory();
        }

        private ServiceConnectionFactory()
        {
        }

        public static ServiceConnectionFactory Instance { get; private set; }

        public IBrowserConnection GetConnection(int pid)
        {
            // The process id is appended to a fixed name, so each browser process gets its own
            // pipe. The same name is used for the plain pipe and, inside the address, for the
            // service.
            var pipeName = $"8440b9eb7d03917b2509b5baeab2a299ce257eb0_{pid}";
            var pipeAddress = $"net.pipe://localhost/SZ_RPAService/{pipeName}";
            var connection = new ServiceConnection(pipeAddress);
            // This first check can take up to about 1.6 s before the factory moves on.
            if (connection.IsConnected)
            {
                NLogger.Default.Info($"Generate Chrome connection with ServiceHost.");
                return connection;
            }

            NLogger.Default.Info($"Generate Chrome connection with OldPipeWraper.");
            // Up to ten rounds, each a 200 ms plain-pipe connect attempt followed by one service
            // Pending call. The first check that succeeds decides the connection type.
            for (var count = 0; count < 10; count++)
            {
                if (IsOldPipeConnected(pipeName, ".", 200))
                {
                    return new EdgeConnection(pipeName);
                }

                else if (IsNewPipeConnected(pipeAddress))
                {
                    return connection;
                }
            }

            // 最终兜底
            NLogger.Default.Info($"Cannot generate valid connection and use OldPipeWraper.");
            // Returned without a check, so its later Start may not connect.
            return new EdgeConnection(pipeName);
        }


        private bool IsOldPipeConnected(string pipeName, string serverName, int timeout)
        {
            try
            {
                // Connects on the local machine (".") and disposes the stream right away, so this
                // only checks that a server accepts a connection. A timeout or any other failure
                // is swallowed and reported as false.
                using (var stream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous))
                {
                    stream.Connect(timeout);
                    if (stream.IsConnected)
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

        private bool IsNewPipeConnected(string pipeAddress)
        {
            try
            {
                using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(PipeConfig.DefaultPipe, pipeAddress))
                {
                    // Makes a single Pending call. Any exception means the service could not be
                    // reached.
                    client.Service.Pending();
                }

                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
