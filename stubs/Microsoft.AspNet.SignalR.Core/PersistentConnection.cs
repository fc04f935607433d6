// Stand-in for Microsoft.AspNet.SignalR.Core.dll, the persistent-connection side of the SignalR 2 server
// that MapSignalR<T>(path) serves: negotiate, connect, reconnect, poll, send, start, abort and ping of
// protocol 1.4 to 2.1 over the long-polling transport (the transport the .NET and JS clients fall back
// to; negotiate offers no WebSockets, and server-sent events and forever frames are refused, so the
// client moves on to long polling). Messages sent to the connections wait in each connection's queue
// under a running message id (the cursor "C") until a poll with that id or later picks them up. A
// connection that neither polls nor sends for DisconnectTimeout is disconnected.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using AppFunc = System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Only QueryString is given here; SignalR's IRequest also carries the url, headers, cookies,
    /// user and OWIN environment.
    /// </summary>
    public interface IRequest
    {
        NameValueCollection QueryString { get; }
    }

    public interface IConnection
    {
        /// <summary>Sends value to every connection of this endpoint but the excluded ones.</summary>
        Task Broadcast(object value, params string[] excludeConnectionIds);
    }

    public abstract class PersistentConnection
    {
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(110);
        private static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);
        private static readonly Task Done = Task.FromResult(0);

        private readonly Dictionary<string, Client> clients = new Dictionary<string, Client>();
        private long lastMessageId;
        private Timer sweeper;

        protected PersistentConnection()
        {
            Connection = new Bus(this);
        }

        protected IConnection Connection { get; }

        protected virtual Task OnConnected(IRequest request, string connectionId) => Done;
        protected virtual Task OnReconnected(IRequest request, string connectionId) => Done;
        protected virtual Task OnDisconnected(IRequest request, string connectionId, bool stopCalled) => Done;
        protected virtual Task OnReceived(IRequest request, string connectionId, string data) => Done;

        private class Client
        {
            public IRequest Request;
            public readonly List<KeyValuePair<long, string>> Queue = new List<KeyValuePair<long, string>>();
            public TaskCompletionSource<bool> Poll;
            public DateTime LastSeen = DateTime.UtcNow;
        }

        private class Request : IRequest
        {
            public Request(NameValueCollection query) { QueryString = query; }
            public NameValueCollection QueryString { get; }
        }

        private class Bus : IConnection
        {
            private readonly PersistentConnection owner;
            public Bus(PersistentConnection owner) { this.owner = owner; }

            public Task Broadcast(object value, params string[] excludeConnectionIds)
            {
                string json = JsonConvert.SerializeObject(value);
                lock (owner.clients)
                {
                    long id = ++owner.lastMessageId;
                    foreach (var client in owner.clients)
                    {
                        if (excludeConnectionIds.Contains(client.Key)) continue;
                        client.Value.Queue.Add(new KeyValuePair<long, string>(id, json));
                        client.Value.Poll?.TrySetResult(true);
                    }
                }
                return Done;
            }
        }

        internal async Task ProcessRequest(IDictionary<string, object> env)
        {
            var context = (HttpListenerContext)env["System.Net.HttpListenerContext"];
            var query = context.Request.QueryString;
            var request = new Request(query);
            string path = (string)env["owin.RequestPath"];
            string id = query["connectionToken"];
            if (path == "/negotiate")
            {
                id = Guid.NewGuid().ToString("N");
                // Negotiate always answers TryWebSockets false here, where SignalR offers
                // WebSockets when the host supports them.
                await Write(context, JsonConvert.SerializeObject(new
                {
                    Url = env["owin.RequestPathBase"],
                    ConnectionToken = id,
                    ConnectionId = id,
                    KeepAliveTimeout = (double?)null,
                    DisconnectTimeout = DisconnectTimeout.TotalSeconds,
                    ConnectionTimeout = ConnectionTimeout.TotalSeconds,
                    TryWebSockets = false,
                    ProtocolVersion = query["clientProtocol"],
                    TransportConnectTimeout = 5.0,
                    LongPollDelay = 0.0,
                }));
                return;
            }
            if (path == "/ping")
            {
                await Write(context, "{\"Response\":\"pong\"}");
                return;
            }
            // Any transport but longPolling gets 400 here; SignalR also serves serverSentEvents,
            // foreverFrame and webSockets.
            if (query["transport"] != "longPolling" || id == null)
            {
                context.Response.StatusCode = 400;
                await Write(context, id == null ? "Protocol error: Missing connection token." : "Protocol error: Unknown transport.");
                return;
            }
            if (path == "/abort")
            {
                if (Remove(id)) await OnDisconnected(request, id, true);
                return;
            }
            long cursor = Interlocked.Read(ref lastMessageId);
            Client client = Find(id, request);
            switch (path)
            {
                case "/connect":
                    await OnConnected(request, id);
                    await Write(context, "{\"C\":\"" + cursor + "\",\"S\":1,\"M\":[]}");
                    break;
                case "/reconnect":
                    await OnReconnected(request, id);
                    await Write(context, await Poll(client, query["messageId"]));
                    break;
                case "/poll":
                    await Write(context, await Poll(client, query["messageId"]));
                    break;
                case "/start":
                    await Write(context, "{\"Response\":\"started\"}");
                    break;
                case "/send":
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = await reader.ReadToEndAsync();
                    await OnReceived(request, id, HttpUtility.ParseQueryString(body)["data"]);
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        private Client Find(string id, IRequest request)
        {
            lock (clients)
            {
                if (!clients.TryGetValue(id, out Client client)) clients[id] = client = new Client { Request = request };
                client.LastSeen = DateTime.UtcNow;
                if (sweeper == null) sweeper = new Timer(_ => Sweep(), null, 5000, 5000);
                return client;
            }
        }

        private bool Remove(string id)
        {
            lock (clients)
            {
                if (!clients.TryGetValue(id, out Client client)) return false;
                clients.Remove(id);
                client.Poll?.TrySetResult(false);
                return true;
            }
        }

        private void Sweep()
        {
            List<KeyValuePair<string, Client>> gone;
            lock (clients)
            {
                gone = clients.Where(c => c.Value.Poll == null && DateTime.UtcNow - c.Value.LastSeen > DisconnectTimeout).ToList();
                foreach (var c in gone) clients.Remove(c.Key);
            }
            foreach (var c in gone) OnDisconnected(c.Value.Request, c.Key, false);
        }

        /// <summary>Drops the messages up to messageId, waits for new ones when none are left, and
        /// answers with what is queued and the id of the last of it.</summary>
        private async Task<string> Poll(Client client, string messageId)
        {
            long.TryParse(messageId, out long seen);
            TaskCompletionSource<bool> poll = null;
            lock (clients)
            {
                client.Queue.RemoveAll(m => m.Key <= seen);
                if (client.Queue.Count == 0)
                    client.Poll = poll = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            if (poll != null) await Task.WhenAny(poll.Task, Task.Delay(ConnectionTimeout));
            lock (clients)
            {
                client.Poll = null;
                client.LastSeen = DateTime.UtcNow;
                long cursor = client.Queue.Count > 0 ? client.Queue[client.Queue.Count - 1].Key : seen;
                return "{\"C\":\"" + cursor + "\",\"M\":[" + string.Join(",", client.Queue.Select(m => m.Value)) + "]}";
            }
        }

        private static async Task Write(HttpListenerContext context, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        /// <summary>Serves a TConnection at path: requests below it go to the connection, the rest on.</summary>
        public static IAppBuilder MapSignalR<TConnection>(this IAppBuilder builder, string path) where TConnection : PersistentConnection
        {
            var connection = Activator.CreateInstance<TConnection>();
            return builder.Use(new Func<AppFunc, AppFunc>(next => env =>
            {
                string requestPath = (string)env["owin.RequestPath"];
                if (!requestPath.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)) return next(env);
                env["owin.RequestPathBase"] = (string)env["owin.RequestPathBase"] + path;
                env["owin.RequestPath"] = requestPath.Substring(path.Length);
                return connection.ProcessRequest(env);
            }));
        }
    }
}
