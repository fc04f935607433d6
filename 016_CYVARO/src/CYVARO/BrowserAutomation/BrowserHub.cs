/*
 * Relays messages between an RPA client and a browser client through a SignalR hub, logging each
 * message and each connection lifecycle event. Both forwarding methods send to every connected
 * client except the caller, so the hub never tracks which connection is the RPA side and which is
 * the browser side. Clients tell the two kinds of message apart by the client method name invoked.
 * The lifecycle overrides only log the connection id and then defer to the base hub.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Logging;
namespace CYVARO.BrowserAutomation
{
    public class BrowserHub : Hub
    {
        /// <summary>
        /// 接收到RPA传来的信息，转发到browser
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendToBrowser(string command,object args)
        {
            Logger.Write(string.Format("接收到RPA请求：{0}, 参数：{1}", command, args));
            // Others excludes the sender, so an RPA client never gets its own command echoed back;
            // if several browsers are connected, each of them receives it.
            Clients.Others.SendToBrowser(command, args);
        }
        /// <summary>
        /// 接收到borwser传来的信息，转发到RPA
        /// </summary>
        /// <param name="response"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendToRPA( string response)
        {
            Logger.Write("发送browser响应到RPA:"+response);
            Clients.Others.SendToRPA(response);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Task OnConnected()
        {
            Logger.Write("client连接 connectionid :" + Context.ConnectionId);
            return base.OnConnected();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Task OnDisconnected(bool stopCalled)
        {
            Logger.Write("client断开 connectionid :" + Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Task OnReconnected()
        {
            Logger.Write("client重连 connectionid :" + Context.ConnectionId);
            return base.OnReconnected();
        }
    }
}
