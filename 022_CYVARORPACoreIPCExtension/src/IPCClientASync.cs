/*
 * Task-based wrappers that run the synchronous IPCClient.Send on a thread-pool thread and await
 * its result.
 */
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Config;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace CYVARO.RPA.Core.IPCExtension
{
    public static class IPCClientASync
    {
        public static async Task<IResponseResult> Send(string pipeName, string action, string data, int sendTimeout)
        {
            return await Task.Run(()=>IPCClient.Send(pipeName, action, data, sendTimeout));
        }

        public static async Task<IResponseResult> Send(string pipeName, string action, string data)
        {
            // Unlike the synchronous overload, this one uses the default config's send timeout
            // converted to whole milliseconds instead of Int32.MaxValue.
            return await Send(pipeName, action, data, (int)((PipeConfig.DefaultPipeAsync.SendTimeout.TotalMilliseconds)));
        }
        public static async Task<IResponseResult> SendBy(string storeKey, string action, string data, int sendTimeout)
        {
            // The pipe name is looked up before the task starts.
            var pipeName = MemoryCache.Default.Get(storeKey) as string;
            return await Send(pipeName, action, data, sendTimeout);
        }
    }
}
