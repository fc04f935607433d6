// Stand-in for a browser (Edge, FireFox, 360se, Chrome) with the product's extension and its native-messaging
// host, the host the browser plugins (005, 024, 021, 009) look for by process name. One program under each
// host's name: `CYVARO.RPA.NativeMessagingHostEdge.exe [url ...] [--window]` opens one window with a tab
// per url (a local HTML file, read with HtmlAgilityPack) and serves, as the host does, the plugin service
// net.pipe://localhost/SZ_RPAService/<id>_<its pid> (IMessageExchange) and the raw pipe <id>_<its pid>
// (4-byte length + JSON). Each request {"method", "params"} is answered from the tabs, pages, cookies
// and downloads it keeps (Browser.cs) as {"code", "status", "result": {"content", "error"}}. It draws
// nothing and runs no script; it ends when its last tab is closed. `--install` writes what installing
// the browser and the extension leaves in the registry (the browser's App Paths key naming this
// program, the extension's key), `--uninstall` removes it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using CYVARO.RPA.IPC;
using CYVARO.RPA.IPC.Builder;
using CYVARO.RPA.IPC.Config;
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.Core;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BrowserExtensionHost
{
    internal static class Program
    {
        /// <summary>
        /// The hosts by program name: the pipe id the plugin joins to the host's pid, the browser's
        /// App Paths key (the browser path Create starts) and the extension's key under the current user.
        /// </summary>
        private static readonly Dictionary<string, string[]> Hosts = new Dictionary<string, string[]>
        {
            ["CYVARO.RPA.NativeMessagingHostEdge"] = new[] { "8440b9eb7d03917b2509b5baeab2a299ce257eb0", "msedge.exe", @"SOFTWARE\Microsoft\Edge\Extensions\badpelibibaolgkipoeccipldjmmbocd" },
            ["CYVARO.RPA.NativeMessagingHostFireFox"] = new[] { "66819f50ea4d7ec659d7013416a623f1fd8ca6da", "firefox.exe", @"Software\Mozilla\NativeMessagingHosts\ii.rpa.chromenativemsg" },
            ["CYVARO.RPA.NativeMessagingHost360"] = new[] { "a1773d62a609dd09e98ea1aebeddbd949b78bf83", "360se6.exe", null },
            ["CYVARO.RPA.NativeMessagingHostChrome"] = new[] { "CYVARO.RPA.NativeMessagingHostChrome", "chrome.exe", null },
        };

        private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        private static int Main(string[] args)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            string name = Path.GetFileNameWithoutExtension(exe);
            if (!Hosts.TryGetValue(name, out string[] host))
            {
                Console.Error.WriteLine("Start this program under a host's name: " + string.Join(", ", Hosts.Keys));
                return 2;
            }
            if (args.Contains("--install"))
            {
                using (var key = Registry.LocalMachine.CreateSubKey(AppPaths + host[1]))
                    key.SetValue("", exe);
                if (host[2] != null)
                    Registry.CurrentUser.CreateSubKey(host[2]).Close();
                return 0;
            }
            if (args.Contains("--uninstall"))
            {
                Registry.LocalMachine.DeleteSubKeyTree(AppPaths + host[1], false);
                if (host[2] != null)
                    Registry.CurrentUser.DeleteSubKeyTree(host[2], false);
                return 0;
            }

            var browser = new Browser(args.Where(a => !a.StartsWith("--")).ToArray());
            var closed = new ManualResetEvent(false);
            browser.LastTabClosed += () => ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(300); closed.Set(); });
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; closed.Set(); };

            string pipeName = host[0] + "_" + Process.GetCurrentProcess().Id;
            var service = ServerGenerator.Instance.Generate(new PipeServerBuilder(PipeConfig.DefaultPipe,
                PipeConfig.DefaultPipe.BasePipeAddress() + pipeName, new List<Type> { typeof(IMessageExchange) }, new Service(browser)));
            service.Open();
            var pipe = new NamedPipeServer<PipeRequest, PipeResponse>(pipeName);
            pipe.ClientMessage += (connection, request) => connection.PushMessage(Answer(browser, request));
            pipe.Start();
            Console.WriteLine(name + " " + pipeName + ": " + browser.Describe());
            closed.WaitOne();
            pipe.Stop();
            try { service.Close(); } catch (Exception) { }
            return 0;
        }

        internal static PipeResponse Answer(Browser browser, PipeRequest request)
        {
            lock (browser)
                return browser.Answer(request.Method, request.Params);
        }

        /// <summary>The plugin service: Request carries one PipeRequest as JSON, the reply is a PipeResponse as JSON.</summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class Service : IMessageExchange
        {
            private readonly Browser browser;

            public Service(Browser browser)
            {
                this.browser = browser;
            }

            public void Pending()
            {
            }

            public IResponseResult Request(IRequestParams request)
            {
                var pipeRequest = JsonConvert.DeserializeObject<PipeRequest>(request.Parameters);
                return new ResponseResult { Result = JsonConvert.SerializeObject(Answer(browser, pipeRequest)) };
            }
        }
    }
}
