/*
 * Talks to the Edge extension host over a named pipe, sending PipeRequest and receiving
 * PipeResponse, for one browser process. The constructor hooks up the pipe client's connect,
 * message and error events. Start launches the client and waits up to one second for the connect
 * event. Send lets one caller at a time push a request, then blocks on waitEvent until the message
 * handler stores the reply in _pipeResponse and signals. Any pipe error stops the client.
 */
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;

namespace CYVARO.RPA.Plugin.Edge
{
    class EdgeConnection : IBrowserConnection
    {
        private NamedPipeClient<PipeResponse, PipeRequest> pipeClient;
        /// <summary>
        /// Set by the Connected handler and consumed by Start. Because it is an auto-reset event,
        /// each signal releases only one WaitOne.
        /// </summary>
        public AutoResetEvent initWait;
        /// <summary>
        /// Send resets it just before each push, and the message handler sets it once _pipeResponse
        /// holds a reply.
        /// </summary>
        public ManualResetEvent waitEvent;
        private readonly string pipeName = "8440b9eb7d03917b2509b5baeab2a299ce257eb0";
        private bool isConnected;

        public bool IsConnected
        {
            get => pipeClient.isConnected;
            set => isConnected = value;
        }

        private PipeResponse _pipeResponse;
        public PipeResponse PipeResponse
        {
            get => _pipeResponse;
            private set => _pipeResponse = value;
        }
        private object _object = new object();
        /// <summary>
        /// Drops the late reply of a Send that timed out, so it cannot answer a later Send.
        /// </summary>
        private readonly LateReplies _lateReplies = new LateReplies();
        /// <summary>
        /// Start waits at most this many milliseconds for the connection. Send takes its own
        /// timeout parameter instead.
        /// </summary>
        private int timeout = 1000;

        public EdgeConnection(string pipeName)
        {
            this.pipeName = pipeName;
            initWait = new AutoResetEvent(false);
            //封送响应是否完成
            waitEvent = new ManualResetEvent(false);

            pipeClient = new NamedPipeClient<PipeResponse, PipeRequest>(pipeName, ".");
            pipeClient.Connected += PipeClient_Connected;
            pipeClient.ServerMessage += PipeClient_ServerMessage;
            pipeClient.Error += PipeClient_Error;
            // Every connect, including any later reconnect, runs PipeClient_Connected, which tells
            // _lateReplies about the new connection.
            pipeClient.AutoReconnect = true;
        }

        private void PipeClient_Error(Exception exception)
        {
            // On any pipe error the client is stopped and isConnected is cleared. The exception
            // message is only logged.
            Stop();
            NLogger.Default.Info($"Edge Pipeclient_Connected Eror:{exception.Message}");
        }

        private void PipeClient_Connected(NamedPipeConnection<PipeResponse, PipeRequest> connection)
        {
            NLogger.Default.Info($"Edge Pipeclient_Connected Succeed");
            _lateReplies.Connected();
            initWait.Set();
        }

        private void PipeClient_ServerMessage(NamedPipeConnection<PipeResponse, PipeRequest> connection, PipeResponse message)
        {
            // Replies carry no id: they are matched by order, and the late reply of a Send that
            // timed out is dropped.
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
                // Returns whether or not the Connected event arrived within the 1000 ms, so
                // callers should check IsConnected afterwards.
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
        /// 发送命令
        /// </summary>
        /// <param name="command"></param>
        /// <param name="params"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public PipeResponse Send(string command, object @params, int timeout = 10000)
        {
            // The request is built per call, so concurrent callers cannot overwrite each other's
            // request before it is pushed under the lock.
            var pipeRequest = new PipeRequest();
            pipeRequest.Method = command;
            // The params are turned into text and parsed back, and the cast needs the parsed
            // result to be a JSON object.
            pipeRequest.Params = (JObject)JsonHelper.JsonDesByNewtonJson(@params.ToString());
            try
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
                while (true)
                {
                    // The lock is held through the whole wait, so a second caller waits until the
                    // first gets its reply or times out. Only one request is in flight at a time.
                    lock (_object)
                    {
                        if (pipeClient.isConnected)
                        {
                            waitEvent.Reset();
                            pipeClient.PushMessage(pipeRequest);
                            // Blocks for up to timeout ms. With the default of 10000, an
                            // unanswered request waits about ten seconds before the checks below
                            // run.
                            var signaled = waitEvent.WaitOne(timeout);
                            if (signaled == true)
                            {
                                timer.Stop();
                                if (_pipeResponse != null) return _pipeResponse;
                                else return null;
                            }
                            else
                            {
                                // Its reply may still come on this connection: it is dropped
                                // when it does.
                                if (_lateReplies.TimedOut(waitEvent, pipeClient.isConnected))
                                    return _pipeResponse;
                                // The stopwatch was started before the loop, so this compares the
                                // total time spent in Send, not just this wait.
                                if (timer.ElapsedMilliseconds > timeout)
                                {
                                    timer.Stop();
                                    return null;
                                }
                            }
                        }
                        else// 管道未连接
                        {
                            // While the pipe is down, Send checks every 100 ms. With the default
                            // 10000 ms timeout that is about a hundred checks before it returns
                            // null.
                            if (timer.ElapsedMilliseconds > timeout)
                            {
                                timer.Stop();
                                return null;
                            }
                        }
                    }
                    // The sleep happens outside the lock, so other callers can take the lock
                    // between polls.
                    Thread.Sleep(100);
                }
            }
            catch (EdgeException eee)
            {
                new EdgeException(eErrorMessageType.EdgeAddinRequestError, eee);
                // An EdgeException raised while sending ends the call with null, the same result
                // as a timeout.
                return null;
            }
        }


    }

}
