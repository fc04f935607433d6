namespace CYVARO.RPA.Core.IPCExtension.Message
{
    /// <summary>
    /// Registry of waiting subjects plus blocking subscribe calls.
    /// </summary>
    public interface ISubscriber
    {
        /// <summary>
        /// Returns the key required by Remove.
        /// </summary>
        string Add(Subject sub);
        bool Remove(string storeKey);
        /// <summary>
        /// 订阅主题
        /// </summary>
        /// <param name="key">消息唯一键</param>
        /// <param name="timeout">超时时间：为-1表示无超时时间</param>
        /// <exception cref="System.TimeoutException"/>
        string SubscribeSync(string key, int timeout);
        /// <summary>
        /// Waits without a time limit.
        /// </summary>
        string SubscribeSync(string key);
    }
}
