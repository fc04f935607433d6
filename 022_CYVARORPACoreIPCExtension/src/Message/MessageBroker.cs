/*
 * In-process publish/subscribe hub keyed by message key. Subjects register under a fresh GUID
 * store key, Publish hands a message to every registered subject whose Key matches, and
 * SubscribeSync blocks until such a message arrives. A message published when no subject with that
 * key is registered is dropped, because nothing is queued.
 */
using System;
using System.Collections.Concurrent;

namespace CYVARO.RPA.Core.IPCExtension.Message
{
    public class MessageBroker : IPublisher, ISubscriber
    {
        private ConcurrentDictionary<string, Subject> subscribers = new ConcurrentDictionary<string, Subject>();
        public string Add(Subject sub)
        {
            if (sub == null)
                throw new NullReferenceException("订阅者不能为空");
            string storeKey = Guid.NewGuid().ToString();
            subscribers.TryAdd(storeKey, sub);
            return storeKey;
        }

        /// <summary>
        /// 发布
        /// </summary>
        /// <param name="msgkey"></param>
        /// <param name="message"></param>
        public void Publish(string msgkey, string message)
        {
            if (string.IsNullOrEmpty(msgkey))
                throw new NullReferenceException("消息键不能为空");
            if (string.IsNullOrEmpty(message))
                throw new NullReferenceException("消息不能为空");
            // Publishing iterates over a snapshot, so subjects added or removed meanwhile do not
            // disturb the loop.
            var keyvalues = subscribers.ToArray();
            foreach (var kv in keyvalues)
            {
                if (kv.Value.Key == msgkey)
                {
                    kv.Value.PushMessage(message);
                }
            }
        }

        public bool Remove(string storeKey)
        {
            Subject sub = null;
            return subscribers.TryRemove(storeKey,out sub);
        }

        /// <summary>
        /// 订阅主题
        /// </summary>
        /// <param name="key">消息唯一键</param>
        /// <param name="timeout">超时时间：为-1表示无超时时间</param>
        /// <exception cref="TimeoutException"/>
        public string SubscribeSync(string key, int timeout)
        {
            // The Subject registers itself with this broker in its constructor and unregisters on
            // dispose, so only messages published between those two points are received.
            using (var s = new Subject(key, this))
            {
                s.Pending(timeout);
                return s.Value;
            }
        }
        public string SubscribeSync(string key)
        {
            return SubscribeSync(key,-1);
        }
    }
}
