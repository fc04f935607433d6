// Stand-in for the Sogou browser (SogouExplorer.exe) with the product's extension, a host the Sogou plugin
// drives: `SogouExplorer.exe [url ...]` opens one window with a tab per url (a local HTML file, read
// with HtmlAgilityPack), joins the relay (CYVARO.RPA.BrowserAutomationServer) as a SignalR client as the
// extension does, and answers each command that reaches it ({"command": ..., "args": ...}) from the tabs,
// pages and cookies it keeps, with {"code", "status", "result": {"content", "error"}}. It draws nothing
// and runs no script. It ends when its last tab is closed.
using System;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;

namespace SogouExplorer
{
    internal static class Program
    {
        /// <summary>Where the extension reaches the relay: the address the plugin uses too.</summary>
        private const string RelayUrl = "http://127.0.0.1:52050/rpa";

        private static int Main(string[] args)
        {
            var browser = new Browser(args);
            var closed = new ManualResetEvent(false);
            browser.LastTabClosed += () => closed.Set();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; closed.Set(); };

            var connection = new Connection(RelayUrl, "type=browser");
            connection.Received += message =>
            {
                JObject reply;
                lock (browser) reply = browser.Answer(JObject.Parse(message));
                connection.Send(reply.ToString(Newtonsoft.Json.Formatting.None));
            };
            // The extension keeps trying until the relay is up, and again after the relay went away.
            connection.Closed += () => ThreadPool.QueueUserWorkItem(_ => { if (!closed.WaitOne(1000)) Connect(connection, closed); });
            Connect(connection, closed);
            Console.WriteLine("SogouExplorer: " + browser.Describe());
            closed.WaitOne();
            connection.Stop();
            return 0;
        }

        private static void Connect(Connection connection, ManualResetEvent closed)
        {
            while (!closed.WaitOne(0))
            {
                try
                {
                    connection.Start().Wait();
                    return;
                }
                catch (Exception)
                {
                    closed.WaitOne(1000);
                }
            }
        }
    }
}
