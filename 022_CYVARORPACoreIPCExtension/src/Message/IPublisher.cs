namespace CYVARO.RPA.Core.IPCExtension.Message
{
    /// <summary>
    /// Sends a message to subscribers waiting on a key.
    /// </summary>
    public interface IPublisher
    {
        /// <summary>
        /// 发布一条消息
        /// </summary>
        /// <param name="Msgkey">订阅消息的键</param>
        /// <param name="message">消息内容</param>
        void Publish(string Msgkey,string message);
    }
}
