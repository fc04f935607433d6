namespace CYVARO.RPA.Core.Common.JsonRPC
{
    /// <summary>
    /// The engine's answer to a message a plugin sent it (IMessageNofify.NotifyEngineAndWaitReturn).
    /// </summary>
    public class JsonRpcResponse
    {
        public int StatusCode { get; set; }
        public string JsonMessage { get; set; }
    }
}
