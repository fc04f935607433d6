// Stand-in for the hub base of Microsoft.AspNet.SignalR.Core.dll: 016's BrowserHub derives from it, but
// 016 maps no hubs (it calls MapSignalR<RelayConnection> only), so no hub dispatcher is stood in for:
// Context and Clients are what such a dispatcher sets before it calls a hub method.
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        public HubCallerContext Context { get; set; }
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public virtual Task OnConnected() => Task.FromResult(0);
        public virtual Task OnDisconnected(bool stopCalled) => Task.FromResult(0);
        public virtual Task OnReconnected() => Task.FromResult(0);

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
    }

    public interface IHubCallerConnectionContext<T>
    {
        /// <summary>The connections other than the caller's.</summary>
        T Others { get; }
    }
}
