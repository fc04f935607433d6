/*
 * Reaches a browser-side service through a channel that ClientGenerator builds for one pipe
 * address. IsConnected probes that address by opening a client and calling Pending, retrying for a
 * while. Send wraps a command and its JSON parameters in a PipeRequest, serializes it with ToJson,
 * sends it through Request under a lock, and deserializes the reply string into a PipeResponse.
 * Start and Stop do nothing, and every probe or request opens and disposes its own client, so no
 * channel is kept between calls.
 */
using System;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.IPC;
using System.IO;
using CYVARO.RPA.IPC.Config;
using System.Threading;

namespace CYVARO.RPA.Plugin.Chrome
{
    /// <summary>
    /// 服务连接
    /// </summary>
    public class ServiceConnection : IBrowserConnection
    {
        #region Fields
        /// <summary>
        ///  管道名称
        /// </summary>
        private readonly string pipeName;
        /// <summary>
        /// 管道响应
        /// </summary>
        private readonly PipeResponse _PipeResponse;
        #endregion
        #region Ctor.
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pipeName"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServiceConnection(string pipeName)
        {
            this.pipeName = pipeName;
        }
        #endregion
        /// <summary>
        /// 连接状态
        /// </summary>
        /// <value></value>
        public bool IsConnected
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Each failed probe adds 50 to durartion and sleeps 50 ms. The loop therefore
                // makes at most 32 attempts (0, 50, ... 1550) and gives up after about 1.6 s of
                // sleeping, plus whatever time each failed attempt takes.
                int durartion = 0;
                while (durartion < 1600)
                {
                    try
                    {
                        NLogger.Default.Info("尝试判断服务端通道是否已连通..." + (durartion / 50).ToString());
                        var ncpUrl = this.pipeName;
                        using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(PipeConfig.DefaultPipe, ncpUrl))
                        {
                            // Any exception from creating the client or from Pending counts as not
                            // reachable yet. The first attempt that gets through returns true at
                            // once.
                            client.Service.Pending();
                        }
                        return true;
                    }
                    catch
                    {
                        durartion += 50;
                        Thread.Sleep(50);
                    }
                }
                return false;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { }
        }
        /// <summary>
        /// pipe response
        /// </summary>
        /// <value></value>
        public PipeResponse PipeResponse
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this._PipeResponse; }
        }

        /// <summary>
        /// 发送方法，等待反馈结果
        /// </summary>
        /// <param name="command"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PipeResponse Send(string command, object @params, int timeout = 10000)
        {
            try
            {
                var ncpUrl = this.pipeName;
                var oPipeRequest = new PipeRequest();
                oPipeRequest.Method = command;
                // The parameters object is turned into text with ToString and parsed back, so it
                // must print as a JSON object for the cast to JObject to work. An exception here
                // lands in the catch below and gives null.
                oPipeRequest.Params = (Newtonsoft.Json.Linq.JObject)JsonHelper.JsonDesByNewtonJson(@params.ToString());
                var message = ToJson(oPipeRequest);
                IResponseResult result = null;
                // The lock on this instance lets only one request at a time use the channel from
                // this object. Serializing the request and parsing the reply happen outside the
                // lock.
                lock (this)
                {
                    var defaultPipe = PipeConfig.DefaultPipe;
                    // timeout is in milliseconds: the default 10000 gives the WCF operation 10
                    // seconds before Request throws.
                    using (var client = ClientGenerator.Instance.Generate<IMessageExchange>(defaultPipe, ncpUrl))
                    {
                        ((System.ServiceModel.IContextChannel)client.Service).OperationTimeout = new TimeSpan(0, 0, 0, 0, timeout);
                        var requestParams = new RequestParams()
                        {
                            Parameters = message
                        };
                        result = client.Service.Request(requestParams);
                    }
                }
                // An empty reply is raised as an IOException so that it goes through the same
                // catch as transport errors. Callers therefore see null in both cases.
                if (result != null && !string.IsNullOrEmpty(result.Result))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PipeResponse>(result.Result);
                }
                else
                {
                    throw new IOException("返回结果为空");
                }
            }
            catch(Exception ex)
            {
                NLogger.Default.Error("发送异常"+ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// 启动连接
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Start() {}
        /// <summary>
        /// 关闭连接
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Stop() {}
        /// <summary>
        /// 转Json
        /// </summary>
        /// <param name="oPipeRequest"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ToJson(PipeRequest oPipeRequest)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(oPipeRequest);
        }
    }
}
