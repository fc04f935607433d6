using System;
using System.Threading;

namespace CYVARO.RPA.NamedPipeWrapper
{
    /// <summary>
    /// Replies on these pipes carry no id, so they are matched to requests by order: a request whose
    /// wait timed out on a live connection is owed one reply, and that late reply is dropped when it
    /// comes, so it cannot answer a later request. One instance serves one client.
    /// </summary>
    public sealed class LateReplies
    {
        private readonly object gate = new object();
        private int owed;

        /// <summary>A new connection carries no reply to a request sent on an earlier one.</summary>
        public void Connected()
        {
            lock (gate)
            {
                owed = 0;
            }
        }

        /// <summary>Runs accept (keep the reply, signal its waiter) unless the reply is a late one.</summary>
        public void Received(Action accept)
        {
            lock (gate)
            {
                if (owed > 0)
                {
                    owed--;
                    return;
                }
                accept();
            }
        }

        /// <summary>
        /// After a request's wait on replied timed out: true when its reply came just then; else, sent on
        /// a live connection, its reply is owed and will be dropped.
        /// </summary>
        public bool TimedOut(WaitHandle replied, bool sentConnected)
        {
            lock (gate)
            {
                if (replied.WaitOne(0))
                {
                    return true;
                }
                if (sentConnected)
                {
                    owed++;
                }
                return false;
            }
        }
    }
}
