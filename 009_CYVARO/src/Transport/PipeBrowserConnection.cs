/*
 * Keeps one long-lived named-pipe client to the browser and turns its event-driven messages into
 * blocking request/reply calls. The constructor wires the connect, message and error events and
 * turns on auto-reconnect. Start begins the client and waits briefly for the connected event.
 * Send, under a monitor lock, resets ResponseSignal, pushes a PipeRequest and waits, while the
 * message handler stores the reply in _pipeResponse and sets the signal. _lateReplies decides
 * which replies are delivered, and an error event stops the client.
 */
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace Transport
{
    /// <summary>
    /// 服务连接
    /// </summary>
    internal class PipeBrowserConnection : IBrowserConnection
    {
        #region Fields
        /// <summary>
        /// 管道对象
        /// </summary>
        private NamedPipeClient<PipeResponse, PipeRequest> _pipe;
        /// <summary>
        /// 监视对象
        /// </summary>
        private object _monitor = new object();
        /// <summary>
        ///  管道名称
        /// </summary>
        private readonly string pipeName = "";
        /// <summary>
        /// 管道连接完成通知
        /// </summary>
        public AutoResetEvent ConnectedSignal;
        /// <summary>
        /// 接收消息通知
        /// </summary>
        public ManualResetEvent ResponseSignal;
        /// <summary>
        /// 快速发送标记
        /// </summary>
        private bool IsFastSend = false;
        /// <summary>
        /// 超时时间1000ms
        /// </summary>
        private int Timeout = 1000;
        /// <summary>
        /// 接收到的值
        /// </summary>
        private PipeResponse _pipeResponse;
        /// <summary>
        /// Drops the late reply of a Send that timed out, so it cannot answer a later Send.
        /// </summary>
        private readonly LateReplies _lateReplies = new LateReplies();
        #endregion
        #region Ctor.
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pipeName"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PipeBrowserConnection(string pipeName)
        {
            this.pipeName = pipeName;
            ConnectedSignal = new AutoResetEvent(false);
            // ResponseSignal is manual-reset, so once a reply arrives it stays set until the next
            // Send resets it.
            ResponseSignal = new ManualResetEvent(false);

            _pipe = new NamedPipeClient<PipeResponse, PipeRequest>(pipeName, NamedPipeDef.PipeServer);
            _pipe.Connected += Client_Connected;
            _pipe.ServerMessage += Client_ServerMessage;
            _pipe.Error += _pipe_Error;
            _pipe.AutoReconnect = true;
        }
        /// <summary>
        /// 失败回调
        /// </summary>
        /// <param name="exception"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void _pipe_Error(Exception exception)
        {
            // Any pipe error stops the client. A Send that is already waiting can then end only
            // through its own timeout checks, since nothing sets ResponseSignal here.
            Stop();
            NLogger.Default.Info("新版管道模式出现错误:" + exception.Message);
        }
        /// <summary>
        /// 管道创建完成后恢复同步执行对象
        /// </summary>
        /// <param name="connection"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Client_Connected(NamedPipeConnection<PipeResponse, PipeRequest> connection)
        {
            NLogger.Default.Info("新版管道模式通道已经创建完成");
            // _lateReplies is notified before ConnectedSignal is set, so it learns of the
            // connection before Start returns from its wait.
            _lateReplies.Connected();
            ConnectedSignal.Set();
        }
        /// <summary>
        /// 消息接收回调恢复同步执行对象
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Client_ServerMessage(NamedPipeConnection<PipeResponse, PipeRequest> connection, PipeResponse message)
        {
            // Replies carry no id: they are matched by order, and the late reply of a Send that
            // timed out is dropped.
            _lateReplies.Received(() =>
            {
                // _pipeResponse is written before the signal is set, so a Send woken by the signal
                // reads this message.
                _pipeResponse = message;
                //信号量恢复
                ResponseSignal.Set();
            });
        }
        #endregion
        /// <summary>
        /// 启动管道
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Start()
        {
            if (_pipe != null)
            {
                // The result of WaitOne is not checked. Start returns when the connected event
                // fires or after Timeout (1000 ms), whichever comes first, and because
                // ConnectedSignal is auto-reset, that wait consumes the signal.
                _pipe.NewStart();
                ConnectedSignal.WaitOne(Timeout);
            }
        }
        /// <summary>
        /// 管道是否连通
        /// </summary>
        /// <value></value>
        public bool IsConnected
        {
            // Reads the client's own flag, so the value follows the pipe and can change between
            // reading it and calling Send.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _pipe.isConnected; }
            // The setter writes IsFastSend, not the connection state.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { IsFastSend = value; }
        }
        /// <summary>
        /// pipe event response
        /// </summary>
        /// <value></value>
        public PipeResponse PipeResponse
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _pipeResponse; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set { _pipeResponse = value; }
        }
        /// <summary>
        /// 关闭管道
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Stop()
        {
            if (_pipe != null)
            {
                IsFastSend = false;
                _pipe.Stop();
            }
        }
        /// <summary>
        /// 发送请求结果
        /// </summary>
        /// <param name="command"></param>
        /// <param name="params"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PipeResponse Send(string command, object @params, int timeout = 2000)
        {
            var request = new PipeRequest();
            request.Method = command;
            // The request is built outside the try, so an exception while parsing the parameters
            // reaches the caller instead of giving null.
            request.Params = (Newtonsoft.Json.Linq.JObject)JsonHelper.JsonDesByNewtonJson(@params.ToString());
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                //浏览器启动的时候有时会退出重试，会导致长时间锁住
                //没有超时时间控制会导致死锁
                //添加超时退出
                while (true)
                {
                    // The monitor keeps one request in flight per connection, because a reply can
                    // be paired with its request only by order.
                    lock (_monitor)
                    {
                        if (_pipe.isConnected)
                        {
                            //重置发送消息通知
                            ResponseSignal.Reset();
                            // ResponseSignal was reset just before, so only a reply delivered
                            // after this push can end the wait below.
                            _pipe.PushMessage(request);
                            if (ResponseSignal.WaitOne(timeout))
                            {
                                sw.Stop();
                                if (_pipeResponse != null)
                                    return _pipeResponse;
                                else
                                    return null;
                            }
                            else
                            {
                                // Its reply may still come on this connection: it is dropped
                                // when it does.
                                if (_lateReplies.TimedOut(ResponseSignal, _pipe.isConnected))
                                    return _pipeResponse;
                                //未超时则继续等待
                                if (sw.ElapsedMilliseconds > timeout)
                                {
                                    // When _lateReplies does not settle the timed-out wait, the
                                    // outcome depends on the total time since the first attempt,
                                    // not on this one wait; if that total is still within timeout,
                                    // the loop pushes the request again.
                                    sw.Stop();
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            //管道没有连接需要超时退出
                            if (sw.ElapsedMilliseconds > timeout)
                            {
                                // While the pipe is down, the loop checks every 100 ms. With the
                                // default 2000 ms that is about 20 checks before null is returned.
                                sw.Stop();
                                return null;
                            }
                        }

                    }
                    // The pause is taken outside the lock, so other Send calls can get in between
                    // attempts.
                    Thread.Sleep(100);
                }
            }
            catch (AutomationErrors.AutomationErrorException ex)
            {
                // Only AutomationErrorException is caught here and turned into null. Other
                // exceptions from the loop propagate to the caller.
                new AutomationErrors.AutomationErrorException(eErrorMessageType.Error_NewVersionServiceConnection_Send, ex);
                return null;
            }
        }
    }
}
