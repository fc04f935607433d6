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
                var command = JObject.Parse(message);
                if (command["command"] == null) return; // another party's reply, not a command
                JObject reply;
                lock (browser) reply = browser.Answer(command);
                connection.Send(reply.ToString(Newtonsoft.Json.Formatting.None));
            };
            // The extension joins the relay as soon as it is up, and again whenever the relay went away.
            var joined = new ManualResetEvent(false);
            new Thread(() =>
            {
                while (!closed.WaitOne(0))
                {
                    if (connection.State == ConnectionState.Disconnected)
                    {
                        try { connection.Start().Wait(); joined.Set(); } catch (Exception) { }
                    }
                    closed.WaitOne(1000);
                }
            }) { IsBackground = true }.Start();
            if (WaitHandle.WaitAny(new WaitHandle[] { joined, closed }) == 0) Console.WriteLine("SogouExplorer: " + browser.Describe());
            closed.WaitOne();
            connection.Stop();
            return 0;
        }
    }
}
