/*
 * One waiting receiver for a message key. When built with an ISubscriber it registers itself
 * there; PushMessage stores a value and signals an auto-reset event, and Pending blocks the
 * waiting thread on that event up to a timeout. Dispose frees the event and removes the
 * registration.
 */
using System;
using System.Xml.Serialization;

namespace CYVARO.RPA.Core.IPCExtension.Message
{
    public class Subject:IDisposable
    {
        private string storeKey;
        private ISubscriber subscriber;

        public Subject(string key, ISubscriber subscriber):this(key)
        {
            this.subscriber = subscriber;
            storeKey = this.subscriber.Add(this);
        }
        internal Subject(string key)
        {
            Key = key;
            AutoEvent = new System.Threading.AutoResetEvent(false); 
        }

        /// <summary>
        /// 订阅者消息唯一键
        /// </summary>
        public string Key { private set; get; }

        /// <summary>
        /// 消息值
        /// </summary>
        public string Value { private set; get; }

        internal System.Threading.AutoResetEvent AutoEvent { get; private set; }

        public void Dispose()
        {
            AutoEvent.Dispose();
            if (!string.IsNullOrEmpty(storeKey))
            {
                subscriber.Remove(storeKey);
                subscriber = null;
            }
        }
        /// <summary>
        /// 挂起线程：直到收到消息数据或者指定超时时间到达
        /// </summary>
        /// <param name="timeout">-1表示无限等待</param>
        public void Pending(int timeout)
        {
            // A timeout of -1 waits forever; any other timeout that expires without a push raises
            // TimeoutException.
            if (!AutoEvent.WaitOne(timeout))
                throw new TimeoutException($"通讯消息订阅超时，超时时间为:{timeout}.");
        }
        internal void PushMessage(string value)
        {
            try
            {
                // Value is written before Set so the woken thread reads it; exceptions, such as
                // Set on an already disposed event, are swallowed.
                this.Value = value;
                AutoEvent.Set(); 
            }
            catch
            { }
        }
    }
}
