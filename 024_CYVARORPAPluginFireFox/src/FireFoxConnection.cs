/*
 * Sends JSON requests to the browser side over a named pipe and blocks until a reply or a timeout.
 * The constructor wires the pipe client's events, and Start begins connecting and waits on
 * initWait for the Connected event. Send pushes one request at a time under a lock and waits on
 * waitEvent, which the server-message handler sets after storing the reply in _pipeResponse. A
 * pipe error stops the client.
 */
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Threading;

namespace CYVARO.RPA.Plugin.FireFox
{
   internal class FireFoxConnection : IBrowserConnection
    {
        private NamedPipeClient<PipeResponse, PipeRequest> pipeClient;
        /// <summary>
        /// Released by the Connected event; Start waits on it.
        /// </summary>
        public AutoResetEvent initWait;
        /// <summary>
        /// Manual-reset: Send resets it before each push, and the message handler sets it once the
        /// reply is stored.
        /// </summary>
        public ManualResetEvent waitEvent;
        private PipeResponse _pipeResponse;
        private bool isConnected = false;
        /// <summary>
        /// The getter reports the pipe client's own connection flag, not the isConnected field.
        /// </summary>
        public bool IsConnected
        {
            get { return pipeClient.isConnected; }
            set { isConnected = value; }
        }
        public PipeResponse PipeResponse
        {
            get { return _pipeResponse; }
            private set { _pipeResponse = value; }
        }

        /// <summary>
        /// Serializes Send, so only one request is in flight and _pipeResponse belongs to that
        /// request.
        /// </summary>
        private object _object = new object();
        /// <summary>
        /// Drops the late reply of a Send that timed out, so it cannot answer a later Send.
        /// </summary>
        private readonly LateReplies _lateReplies = new LateReplies();
        private readonly string pipeName = "66819f50ea4d7ec659d7013416a623f1fd8ca6da";
        /// <summary>
        /// Start's wait for the first connection, in milliseconds.
        /// </summary>
        int timeout = 1000;
        public FireFoxConnection(string pipeName)
        {
            this.pipeName = pipeName;
            initWait = new AutoResetEvent(false);
            waitEvent = new ManualResetEvent(false);
            pipeClient = new NamedPipeClient<PipeResponse, PipeRequest>(pipeName, ".");
            pipeClient.Connected += PipeClient_Connected;
            //服务端调此方法
            pipeClient.ServerMessage += PipeClient_ServerMessage;
            pipeClient.Error += PipeClient_Error;
            pipeClient.AutoReconnect = true;
        }

        private void PipeClient_Error(Exception exception)
        {
            Stop();
            NLogger.Default.Info("FrieFox Pipeclient_Connected Eror:" + exception.Message);
        }
        private void PipeClient_Connected(NamedPipeConnection<PipeResponse, PipeRequest> connection)
        {
            NLogger.Default.Info("FrieFox Pipeclient_Connected Succeed");
            // Runs on each connection: it notifies _lateReplies and then releases anyone waiting
            // in Start.
            _lateReplies.Connected();
            initWait.Set();
        }
        private void PipeClient_ServerMessage(NamedPipeConnection<PipeResponse, PipeRequest> connection, PipeResponse message)
        {
            // Replies carry no id: they are matched by order, and the late reply of a Send that
            // timed out is dropped. The reply is stored before signalling, so Send reads it only
            // after the wait completes.
            _lateReplies.Received(() =>
            {
                _pipeResponse = message;
                waitEvent.Set();
            });
        }

        public void Start()
        {
            if (pipeClient != null)
            {
                pipeClient.NewStart();
                // Returns after the wait even if no connection was made; Send then waits for the
                // connection on its own.
                initWait.WaitOne(timeout);
            }
        }
        public void Stop()
        {
            if (pipeClient != null)
            {
                isConnected = false;
                pipeClient.Stop();
            }
        }

        /// <summary>
        /// Retries every 100 ms until the client is connected, then pushes the request and waits up
        /// to timeout ms for the reply; it returns the reply, or null on timeout. The same timeout
        /// bounds both the reply wait and the overall Stopwatch, so a reply wait that times out
        /// normally ends the call with null. Example: with timeout 10000 and no connection, roughly
        /// one hundred checks pass before null.
        /// </summary>
        public PipeResponse Send(string command, object @params, int timeout = 10000)
        {
            var pipeRequest = new PipeRequest();
            pipeRequest.Method = command;
            // params must not be null, since ToString is called on it, and its text must
            // deserialize to a JSON object for the JObject cast.
            pipeRequest.Params = (JObject)JsonHelper.JsonDesByNewtonJson(@params.ToString());
            try
            {
                var _timeout = new Stopwatch();
                _timeout.Start();

                while (true)
                {
                    lock (_object)
                    {
                        if (pipeClient.isConnected)
                        {
                            // Resetting before the push means a signal left over from an earlier
                            // reply cannot satisfy this wait.
                            waitEvent.Reset();
                            pipeClient.PushMessage(pipeRequest);
                            if (waitEvent.WaitOne(timeout))
                            {
                                _timeout.Stop();
                                if (_pipeResponse != null)
                                    return _pipeResponse;
                                else
                                    return null;
                            }
                            else
                            {
                                // Its reply may still come on this connection: it is dropped
                                // when it does.
                                if (_lateReplies.TimedOut(waitEvent, pipeClient.isConnected))
                                    return _pipeResponse;
                                if (_timeout.ElapsedMilliseconds > timeout)
                                {
                                    _timeout.Stop();
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            // While the pipe is disconnected, nothing is sent; only the overall
                            // timeout ends the loop.
                            if (_timeout.ElapsedMilliseconds > timeout)
                            {
                                _timeout.Stop();
                                return null;
                            }
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (FireFoxException e)
            {
                new FireFoxException(eErrorMessageType.Communication_Error, e);
                return null;
            }

        }

    }
}
