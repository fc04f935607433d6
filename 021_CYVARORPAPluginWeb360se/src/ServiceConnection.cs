/*
 * Chooses and implements the pipe transport to the native messaging host. The factory builds a
 * pipe name from a fixed prefix and the host's process id and tries a service client at a net.pipe
 * address first. Failing that, it probes a raw named pipe and the service address in turns, up to
 * ten times, and falls back to Chrome360Connection. ServiceConnection sends each command as a
 * serialized PipeRequest through a fresh client and turns the reply string back into a
 * PipeResponse.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Config;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Pipes;

namespace CYVARO.RPA.Plugin.Web360se
{
    public class ServiceConnectionFactory
    {
        /// <summary>
        /// Singleton: the static constructor builds the only instance, and the private constructor
        /// stops others from being made.
        /// </summary>
        static ServiceConnectionFactory()
        {
            Instance = new ServiceConnectionFactory();
        }

        private ServiceConnectionFactory() { }

        public static ServiceConnectionFactory Instance { get; private set; }

        public IBrowserConnection GetConnection(int pid)
        {
            // The host's pid is appended after an underscore; for example, pid 4321 gives a name
            // ending "_4321". The same name is used as the raw pipe name and as the last segment
            // of the service address.
            string namedPipeGuid = $"a1773d62a609dd09e98ea1aebeddbd949b78bf83_{pid}";
            string globalPipeAddress = "net.pipe://localhost/SZ_RPAService/" + namedPipeGuid;

            ServiceConnection connection = new ServiceConnection(globalPipeAddress);
            // Reading IsConnected can take up to 8 attempts 200 ms apart before this falls
            // through.
            if (connection.IsConnected)
            {
                NLogger.Default.Info("Generate Chrome connection with ServiceHost.");
                return connection;
            }

            NLogger.Default.Info("Generate Chrome connection with OldPipeWraper.");
            // Each round tries the raw pipe first, waiting up to 200 ms, and then makes one
            // attempt at the service address.
            for (int i = 0; i < 10; ++i)
            {
                if (IsOldPipeConnected(namedPipeGuid, ".", 200))
                {
                    return new Chrome360Connection(namedPipeGuid);
                }
                else if (IsNewPipeConnected(globalPipeAddress))
                {
                    return connection;
                }
            }

            NLogger.Default.Info("Cannot generate valid connection and use OldPipeWraper.");
            // The raw-pipe connection is returned even when neither probe answered.
            return new Chrome360Connection(namedPipeGuid);
        }

        private bool IsOldPipeConnected(string pipeName, string serverName, int timeout)
        {
            try
            {
                // Connecting and then disposing only shows that a server is listening. A timeout
                // or other error is caught and gives false.
                using (NamedPipeClientStream namedPipe = new NamedPipeClientStream(
                    serverName,
                    pipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous | PipeOptions.WriteThrough
                    ))
                {
                    namedPipe.Connect(timeout);
                    if (namedPipe.IsConnected) { return true; }
                }
            }
            catch { }
            return false;
        }

        private bool IsNewPipeConnected(string pipeAddress)
        {
            try
            {
                string messageAddress = pipeAddress;

                using (IClient<IMessageExchange> client = ClientGenerator.Instance.Generate<IMessageExchange>(
                    PipeConfig.DefaultPipe, messageAddress))
                {
                    // A Pending call is used as a liveness probe; any exception means the address
                    // is not usable.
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
                // i steps 0, 200, …, 1400, so there are 8 attempts, logged as 0 to 7, with a 200
                // ms sleep after each failure.
                for (int i = 0; i < 8 * 200; i += 200)
                {
                    try
                    {
                        NLogger.Default.Info($"Pending Connection Chrome ServiceHost:{i / 200}");

                        string messageAddress = pipeName;

                        using (IClient<IMessageExchange> client = ClientGenerator.Instance.Generate<IMessageExchange>(
                            PipeConfig.DefaultPipe, messageAddress))
                        {
                            client.Service.Pending();
                        }
                        return true;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
                return false;
            }
            // Assignments are ignored; the getter always probes again.
            set
            {
            
            }
        }

        public PipeResponse PipeResponse { get; }

        /// <summary>
        /// Opens a new WCF client for every request. Calls on the same instance are serialized by
        /// the lock. Any failure, including an empty reply, is logged with its cause and the
        /// method returns null, as Chrome360Connection does; callers test for null.
        /// </summary>
        public PipeResponse Send(string command, object @params, int timeout = 10000)
        {
            try
            {
                string messageAddress = pipeName;
                var request = new PipeRequest();
                request.Method = command;
                // @params is turned to text and parsed back, so it must print as a JSON object, as
                // the JObject arguments passed by Chrome360 do.
                request.Params = (JObject)JsonHelper.JsonDesByNewtonJson(@params.ToString());
                string serviceParam = GetSubmitString(request);

                IResponseResult response = null;

                lock (this)
                {
                    var config = PipeConfig.DefaultPipe;
                    var newConfig = new PipeConfig
                    {
                        CloseTimeout = config.CloseTimeout,
                        MaxBufferPoolSize = config.MaxBufferPoolSize,
                        MaxBufferSize = config.MaxBufferSize,
                        MaxConnections = config.MaxConnections,
                        MaxReceivedMessageSize = config.MaxReceivedMessageSize,
                        OpenTimeout = config.OpenTimeout,
                        ReceiveTimeout = new TimeSpan(0, 0, 0, 0, timeout),
                        SendTimeout = config.SendTimeout,
                        TransactionFlow = config.TransactionFlow,
                        TransactionProtocol = config.TransactionProtocol,
                        TransferMode = config.TransferMode
                    };
                    using (IClient<IMessageExchange> client = ClientGenerator.Instance.Generate<IMessageExchange>(config, messageAddress))
                    {
                        ((System.ServiceModel.IContextChannel)client.Service).OperationTimeout = new TimeSpan(0, 0, 0, 0, timeout);

                        var requestParams = new RequestParams { Parameters = serviceParam };
                        response = client.Service.Request(requestParams);
                    }
                }
                if (response != null && !string.IsNullOrEmpty(response.Result))
                {
                    // The reply text is itself JSON for a whole PipeResponse.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PipeResponse>(response.Result);
                }
                else
                {
                    throw new IOException("The remote host has alreay repled,but the content is empty!");
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Nothing to open or close, because each Send creates and disposes its own client.
        /// </summary>
        public void Start() { }
        public void Stop() { }

        /// <summary>
        /// Serializes the request with Newtonsoft.Json's default settings.
        /// </summary>
        private string GetSubmitString(PipeRequest obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }
}
