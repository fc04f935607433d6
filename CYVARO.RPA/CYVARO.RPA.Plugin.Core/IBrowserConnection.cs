namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// 浏览器连接: the request/response link between a browser plugin and the browser side
    /// (a named pipe, or the plugin service host). Send gives back the reply, or null on timeout.
    /// </summary>
    public interface IBrowserConnection
    {
        bool IsConnected { get; }
        /// <summary>The last reply.</summary>
        PipeResponse PipeResponse { get; }
        PipeResponse Send(string command, object @params, int timeout = 10000);
        void Start();
        void Stop();
    }
}
