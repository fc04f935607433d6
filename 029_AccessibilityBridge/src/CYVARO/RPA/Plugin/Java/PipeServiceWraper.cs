/*
 * Sends a JavaMessage over a named pipe on the local machine, blocks until its reply text arrives,
 * then parses that text into a JMessage. The constructor starts a background task that creates the
 * client, hooks its connect and message callbacks, turns on auto-reconnect and waits up to five
 * seconds for a connection. Each send resets a shared event, pushes the message and waits up to
 * ten seconds for the receive callback to store the reply and set that event.
 */
#region

using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.Entities;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
#endregion

namespace CYVARO.RPA.Plugin.Java
{
    public class PipeServiceWraper
    {
        /// <summary>
        /// Set by the connect callback, so the connect task can stop waiting before its five
        /// seconds run out.
        /// </summary>
        private AutoResetEvent _connectAutoResetEvent;
        private NamedPipeClient<JavaMessage> _currentJavaMessageClient;
        /// <summary>
        /// Manual-reset, so a reply that sets it between the push and the wait is still seen; each
        /// send resets it first.
        /// </summary>
        private ManualResetEvent _manualEvent;
        /// <summary>
        /// Raw result text of the latest reply, written on the callback thread and read only after
        /// the event is signaled.
        /// </summary>
        private string _receiveJMessage;
        private readonly LateReplies _lateReplies = new LateReplies();
        private Task _connectTask;

        public PipeServiceWraper(string address)
        {
            _connectAutoResetEvent = new AutoResetEvent(false);
            _manualEvent = new ManualResetEvent(false);
            _connectTask = Task.Factory.StartNew(() =>
            {
                if (_currentJavaMessageClient == null)
                {
                    _currentJavaMessageClient = new NamedPipeClient<JavaMessage>(address, ".");
                    _currentJavaMessageClient.Connected += ConnectCallBack;
                    _currentJavaMessageClient.ServerMessage += ReceiveCallBack;
                    _currentJavaMessageClient.AutoReconnect = true;
                    _currentJavaMessageClient.Start();
                    _connectAutoResetEvent.WaitOne(5000);
                }
            });
        }

        public bool IsConnected
        {
            get
            {
                if (_currentJavaMessageClient != null && _currentJavaMessageClient.isConnected)
                {
                    return true;
                }
                return false;
            }
        }

        public JMessage SendJavaActinMessage(JavaMessage javaMessage)
        {
            _manualEvent.Reset();
            // The client is made by the connect task: wait for it (at most its five seconds).
            _connectTask.Wait();
            // A message pushed with no connection is dropped by the client and gets no reply.
            bool sent = _currentJavaMessageClient.isConnected;
            _currentJavaMessageClient.PushMessage(javaMessage);
            if (_manualEvent.WaitOne(10000))
            {
                return JsonHelper.ToObject<JMessage>(_receiveJMessage);
            }
            else
            {
                // Its reply may still come on this connection: the next reply is dropped as its.
                if (_lateReplies.TimedOut(_manualEvent, sent))
                {
                    return JsonHelper.ToObject<JMessage>(_receiveJMessage);
                }
                // Reached when the ten-second wait timed out and the late-reply check returns
                // false.
                throw new ErrorFactory.RpaException(eErrorMessageType.GetMessageErrorMessage);
            }
        }

        private void ConnectCallBack(NamedPipeConnection<JavaMessage, JavaMessage> connection)
        {
            NLogger.Default.Info("连接成功");
            _lateReplies.Connected();
            _connectAutoResetEvent.Set();
        }

        private void ReceiveCallBack(NamedPipeConnection<JavaMessage, JavaMessage> connection, JavaMessage message)
        {
            _lateReplies.Received(() =>
            {
                _receiveJMessage = message.excuteResult;
                _manualEvent.Set();
            });
        }
    }
}
