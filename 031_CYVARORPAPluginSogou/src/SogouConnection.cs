using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Diagnostics;
using System.Threading;

namespace CYVARO.RPA.Plugin.Sogou
{
    /// <summary>
    /// Connection to the local automation service. Requests and responses are matched only by
    /// order: one AutoResetEvent and one PipeResponse field shared by every caller.
    /// </summary>
    class SogouConnection : IBrowserConnection
    {

        private Connection connection;
        /// <summary>
        /// Reported as connected whenever the server process is running, whatever the SignalR state
        /// is; the setter does nothing.
        /// </summary>
        public bool IsConnected { get => Process.GetProcessesByName("CYVARO.RPA.BrowserAutomationServer").Length > 0; set { } }
        public PipeResponse PipeResponse { get; set; }

        private object _object = new object();
        private int connection_timeout = 30 * 1000;

        private AutoResetEvent waitEvent = new AutoResetEvent(false);

        public SogouConnection(int timeout)
        {
            this.connection_timeout = timeout;
            try
            {
                string address = "http://127.0.0.1:52050/rpa";
                //创建连接对象，指定客户端模式
                this.connection = new Connection(address, "clientId=RPA");
                connection.TraceLevel = Microsoft.AspNet.SignalR.Client.TraceLevels.All;
                connection.TraceWriter = Console.Out;
                //连接异常时的回调，
                connection.Error += (ex) =>NLogger.Default.Error("Service Error: " + ex.Message);
                connection.StateChanged += Connection_StateChanged;
                connection.Received += Connection_Received;
               
                //异步调用连接
                connection.Start().Wait();
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("Service Connected Eror:" + ex.Message);
                throw new SogouException(eErrorMessageType.SogouPluginNotLoaded);
            }
        }

        private void Connection_Received(string obj)
        {
            NLogger.Default.Info("Service Response " + obj);
            // Whatever message arrives last replaces PipeResponse, then Send is woken up.
            PipeResponse = JsonConvert.DeserializeObject<PipeResponse>(obj);
            waitEvent.Set();
        }

        private void Connection_StateChanged(Microsoft.AspNet.SignalR.Client.StateChange obj)
        {
            NLogger.Default.Info(string.Format("Service Sate: {0}  {1}", obj.OldState, obj.NewState));
        }

        /// <summary>
        /// The timeout argument is ignored; the value given to the constructor is used. A tab query
        /// (tabs.query, tabs.get, tabs.getDetail) is sent again every second until a response
        /// arrives or the time runs out, as the relay drops a message sent before the browser
        /// extension has joined (just after Create starts the browser); any other command is sent
        /// once, so the browser never runs it twice.
        /// </summary>
        public PipeResponse Send(string command, object args, int timeout)
        {
            
            NLogger.Default.Info(string.Format("Sogou Plugin Send:  {0} {1}",command,args));

            timeout = this.connection_timeout;
            lock (_object)
            {
                // Cleared before sending so that an earlier response is not read as the reply to this
                // command.
                waitEvent.Reset();
                PipeResponse = null;
                if(IsConnected)
                {
                    bool resend = command == "tabs.query" || command == "tabs.get" || command == "tabs.getDetail";
                    for (bool first = true; timeout > 0; first = false)
                    {
                        if (first || resend)
                        {
                            //开启一条线程异步发送请求
                            var thread = new Thread(new ThreadStart(() =>
                            {
                                var tArgs = new { command, args };
                                connection.Send(JsonConvert.SerializeObject(tArgs));
                            }));
                            thread.Start();
                        }
                        waitEvent.WaitOne(1000);
                        if (this.PipeResponse != null) break;
                        // With a 10000 ms timeout this gives up to 10 one-second
                        // waits, then returns null.
                        timeout -= 1000;
                    }
                    return this.PipeResponse;
                }
                else
                {
                    NLogger.Default.Info("Service Disconnect!");
                    // The server process is not running, so the caller gets an exception.
                    throw new SogouException(eErrorMessageType.SogouPluginNotLoaded);
                    return null;
                }
                
            }
        }

        public void Start()
        {
           
        }

        public void Stop()
        {
            
        }
    }
}
