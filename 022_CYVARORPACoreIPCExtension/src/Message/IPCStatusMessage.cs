namespace CYVARO.RPA.Core.IPCExtension.Message
{
    /// <summary>
    /// IPC状态响应文本
    /// </summary>
    public class IPCStatusMessage
    {
        /// <summary>
        /// 状态码
        /// </summary>
        public int Status { get; set; }
    }
}
