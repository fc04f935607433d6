namespace BrowserPlugin
{
    using System;
    using System.Threading;
    using System.Diagnostics;
    using CYVARO.RPA;
    using CYVARO.RPA.Plugin.Core;
    using CYVARO.RPA.ActionLab;
    using CYVARO.RPA.NamedPipeWrapper;
    using CYVARO.RPA.WinAutomation.CommonUtility;
    using Errors;

    /// <summary>
    /// Represents the pluginConnection connection to the browser plugin
    /// </summary>
    internal class NamedPipeBrowserConnection : IBrowserConnection
    {
        #region NamedPipeBrowserConnection Parameters

        /// <summary>
        /// Lock object for sending
        /// </summary>
        object instanceObj;

        /// <summary>
        /// Connection communication object
        /// </summary>
        NamedPipeClient<PipeResponse, PipeRequest> pluginPipeClient;

        /// <summary>
        /// pipeName
        /// </summary>
        readonly string pipeName;

        /// <summary>
        /// Thread blocking waiting for the connection
        /// </summary>
        public AutoResetEvent connectedSignal;

        /// <summary>
        /// Thread blocking waiting for any message
        /// </summary>
        public ManualResetEvent waitResponse;

        /// <summary>
        /// Whether the communication connection is successful
        /// </summary>
        public bool IsConnected
        {
            get { return pluginPipeClient.isConnected; }
            set { isConnected = value; }
        }

        /// <summary>
        /// Whether the communication connection is successful
        /// </summary>
        bool isConnected;

        /// <summary>
        /// Waiting for connection timeout
        /// </summary>
        int BrowserCreatetimeOut;

        /// <summary>
        /// Last message processing pipeline response
        /// </summary>
        PipeResponse servicePipeResponse;

        /// <summary>
        /// Drops the late reply of a Send that timed out, so it cannot answer a later Send.
        /// </summary>
        readonly LateReplies lateReplies = new LateReplies();

        /// <summary>
        /// Message processing pipeline response
        /// </summary>
        public PipeResponse PipeResponse
        {
            get { return servicePipeResponse; }
            private set { servicePipeResponse = value; }
        }

        #endregion

        #region NamedPipeBrowserConnection constructors

        /// <summary>
        /// Initializes a new instance of the NamedPipeBrowserConnection for the plugin port.
        /// </summary>
        /// <param name="pluginPort">The port used in the name of the pipe.</param>
        public NamedPipeBrowserConnection(int pluginPort)
        {
            instanceObj = new object();

            pipeName = BrowserConstants.PrefixPlugin;
            BrowserCreatetimeOut = 1000;

            pipeName += string.Format(BrowserConstants.SuffixPlugin, pluginPort);
            connectedSignal = new AutoResetEvent(false);
            waitResponse = new ManualResetEvent(false);

            pluginPipeClient = new NamedPipeClient<PipeResponse, PipeRequest>(pipeName, BrowserConstants.PipeClientName);
            pluginPipeClient.Connected += ClientConnected;
            pluginPipeClient.ServerMessage += ClientServerMessage;
            pluginPipeClient.Error += OnException;
            pluginPipeClient.AutoReconnect = true;
        }


        /// <summary>
        /// Processing error handling
        /// </summary>
        /// <param name="exception"></param>
        private void OnException(Exception exception)
        {
            Stop();
            NLogger.Default.Info(BrowserConstants.PipeErrorLog + exception.Message);
        }

        /// <summary>
        /// Client Connection
        /// </summary>
        /// <param name="connection"></param>
        private void ClientConnected(NamedPipeConnection<PipeResponse, PipeRequest> connection)
        {
            NLogger.Default.Info(BrowserConstants.PipeConnectionCly);
            lateReplies.Connected();
            connectedSignal.Set();
        }

        /// <summary>
        /// Message recieved on client event callback
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="messageBack"></param>
        private void ClientServerMessage(NamedPipeConnection<PipeResponse, PipeRequest> connection,
            PipeResponse messageBack)
        {
            // Replies carry no id: they are matched by order, and the late reply of a Send that
            // timed out is dropped.
            lateReplies.Received(() =>
            {
                PipeResponse = messageBack;
                waitResponse.Set();
            });
        }

        #endregion

        #region NamedPipeBrowserConnection methods

        /// <summary>
        /// Start pipeline
        /// </summary>
        /// <returns></returns>
        public void Start()
        {
            if (pluginPipeClient != null)
            {
                pluginPipeClient.NewStart();
                //blockingwaiting for the connection
                connectedSignal.WaitOne(BrowserCreatetimeOut);
            }
        }

        /// <summary>
        ///  End pipeline
        /// </summary>
        public void Stop()
        {
            if (pluginPipeClient != null)
            {
                isConnected = false;
                pluginPipeClient.Stop();
            }
        }

        /// <summary>
        /// The client sends a message and waits for the server to receive the return
        /// </summary>
        /// <param name="method">optype</param>
        /// <param name="request">request</param>
        /// <param name="timeOut">Timeout</param>
        /// <returns></returns>
        public PipeResponse Send(string method, object request, int timeOut = 10000)
        {
            var pipeReqContent = new PipeRequest
            {
                //get operation type
                Method = method,
                //get param data
                Params = (Newtonsoft.Json.Linq.JObject)JsonHelper.JsonDesByNewtonJson(request.ToString())
            };

            try
            {
                //Start timing
                var sw = new Stopwatch();
                sw.Start();
                while (true)
                {
                    lock (instanceObj)
                    {
                        if (pluginPipeClient.isConnected)
                        {
                            waitResponse.Reset();
                            pluginPipeClient.PushMessage(pipeReqContent);
                            if (waitResponse.WaitOne(timeOut))
                            {
                                // Stop timing
                                sw.Stop();
                                if (PipeResponse != null)
                                {
                                    return PipeResponse;
                                }
                                return null;
                            }
                            // Its reply may still come on this connection: it is dropped when it does.
                            if (lateReplies.TimedOut(waitResponse, pluginPipeClient.isConnected))
                            {
                                return PipeResponse;
                            }
                        }
                        if (sw.ElapsedMilliseconds > timeOut)
                        {
                            // Stop timing
                            sw.Stop();
                            return null;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (CommandException r)
            { 
                new CommandException(eErrorMessageType.RecognitionConnectBrowser, r);
                return null;
            }
        }

        #endregion
    }
}
