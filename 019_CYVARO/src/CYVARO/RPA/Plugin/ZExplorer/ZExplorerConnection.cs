/*
 * Opens .NET Remoting proxies to a browser process over an IPC channel named by its process id.
 * The constructor builds two URLs, one for a window object and one for a DOM object. It records
 * success in IsConnected, or stores the exception message in ConnectError instead of throwing.
 * Activator.GetObject only creates proxies, so a true IsConnected does not mean the remote side
 * answered.
 */
using CYVARO.RPA.Plugin.ZExplorer.IPC;
using System;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    public class ZExplorerConnection
    {
        IBrowser _window;
        IBrowserDom _dom;
        bool _isConnected;
        string _connectError;
        public IBrowser Window { get => _window; private set => _window = value; }
        public IBrowserDom Dom { get => _dom; private set => _dom = value; }
        /// <summary>
        /// The public setter lets callers change the recorded status after construction.
        /// </summary>
        public bool IsConnected { get => _isConnected; set => _isConnected = value; }
        public string ConnectError { get => _connectError; set => _connectError = value; }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ZExplorerConnection(int pid)
        {
            try
            {
                string port = pid.ToString();
                string url_entry = $"ipc://{port}/" + the.name.ToString();  //远程程序访问的端口地址及名称
                string url_dom = $"ipc://{port}/" + the.dom.ToString();  //远程程序访问的端口地址及名称

                Window = (IBrowser)Activator.GetObject(typeof(IBrowser), url_entry);
                Dom = (IBrowserDom)Activator.GetObject(typeof(IBrowserDom), url_dom);
                // Reached only when both proxies were created without an exception.
                IsConnected = true;
            }
            catch (Exception ex)
            {
                ConnectError = ex.Message;
                IsConnected = false;
            }
        }
    }
}
