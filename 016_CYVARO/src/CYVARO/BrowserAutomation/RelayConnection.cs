/*
 * Relays raw text between clients over a SignalR persistent connection. Whatever one client sends
 * is broadcast to every other connection. Connect, disconnect and reconnect events are logged with
 * the client's self-declared "type" query-string value.
 */
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Logging;
namespace CYVARO.BrowserAutomation {
    class RelayConnection : PersistentConnection
     {
        protected override Task OnConnected(IRequest request, string connectionId)
        {
            // A client that sends no type yields null, which concatenates as empty text.
            Logger.Write(request.QueryString["type"] + "连接 connectionid :" + connectionId);
            return base.OnConnected(request, connectionId);
        }

        protected override Task OnDisconnected(IRequest request, string connectionId, bool stopCalled)
        {
            Logger.Write(request.QueryString["type"] + "断开 connectionid :" + connectionId);
            return base.OnDisconnected(request, connectionId, stopCalled);
        }

        protected override Task OnReconnected(IRequest request, string connectionId)
        {
            Logger.Write(request.QueryString["type"] + "重连 connectionid :" + connectionId);
            return base.OnReconnected(request, connectionId);
        }

        protected override Task OnReceived(IRequest request, string connectionId, string data)
        {
            // The connection id is passed as an exclusion, so the sender does not receive its own
            // data.
            return Connection.Broadcast(data, connectionId);
        }
	}
}
