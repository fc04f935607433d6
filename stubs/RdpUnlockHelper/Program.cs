// Stand-in for the local RDP unlock helper (020 RemoteUnlockClient.RdpService starts it elevated and
// sends it "RDPUnlock,<json>" over TCP port 6447). It keeps this machine's console state: locked
// until an RDPUnlock request names an account it knows with its password. Its accounts and address
// come from RdpUnlockHelper.json beside it ({"address":"127.0.0.1","port":6447,"accounts":{"user":
// "password"}}); each request gets a JMessage reply {status, message, info}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RdpUnlockHelper
{
    public static class Program
    {
        private static readonly object sync = new object();
        private static bool locked = true;

        public static int Main(string[] args)
        {
            string settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RdpUnlockHelper.json");
            JObject settings = File.Exists(settingsFile) ? JObject.Parse(File.ReadAllText(settingsFile)) : new JObject();
            IPAddress address = IPAddress.Parse((string)settings["address"] ?? "127.0.0.1");
            int port = (int?)settings["port"] ?? 6447;
            Dictionary<string, string> accounts = settings["accounts"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();

            TcpListener listener = new TcpListener(address, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine($"{address}:{port}: {ex.Message}");
                return 1;
            }
            Console.WriteLine($"RDP unlock helper on {address}:{port}, {accounts.Count} account(s), console locked");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    using (client)
                    {
                        Serve(client.GetStream(), accounts);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers each request of one connection until the client closes it.</summary>
        private static void Serve(NetworkStream stream, Dictionary<string, string> accounts)
        {
            byte[] buffer = new byte[8192];
            int read;
            try
            {
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    string reply = JsonConvert.SerializeObject(Handle(Encoding.UTF8.GetString(buffer, 0, read), accounts));
                    Console.WriteLine(reply);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>"command,{json}" followed by the client's terminator, which is not part of the JSON.</summary>
        private static JObject Handle(string request, Dictionary<string, string> accounts)
        {
            int comma = request.IndexOf(',');
            string command = comma < 0 ? request : request.Substring(0, comma);
            if (command != "RDPUnlock")
            {
                return Reply(0, "unknown command: " + command);
            }
            JObject credentials;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(request.Substring(comma + 1))) { SupportMultipleContent = true })
                {
                    credentials = JObject.Load(reader);
                }
            }
            catch (JsonException ex)
            {
                return Reply(0, "bad request: " + ex.Message);
            }
            string user = (string)credentials["UserName"];
            string password = (string)credentials["Password"];
            if (user == null || !accounts.TryGetValue(user, out string known) || known != password)
            {
                return Reply(0, "用户名或密码错误");
            }
            bool wasLocked;
            lock (sync)
            {
                wasLocked = locked;
                locked = false;
            }
            return Reply(1, wasLocked ? "解锁成功" : "已解锁", user);
        }

        private static JObject Reply(int status, string message, string info = null)
        {
            return new JObject { ["status"] = status, ["message"] = message, ["info"] = info };
        }
    }
}
