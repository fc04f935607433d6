// Stand-in for the network USB hub's command-line tool (its commands top, setport and cusport; the
// vendor's tool is not in the repository). It keeps the hubs it knows and the state of each of
// their ports in a JSON file (USBHUB_STATE, else usbhub.json beside it):
// {"hubs":{"<ip>:<port>":{"ports":4,"open":["1"]}}}. The program is run under the command's name:
//   top /r <ip> <port>                   the hub's ports: "NumSpec: <n>", then each port's state
//   setport /r <ip> <port> /port <p>     opens port p: "Success"
//   cusport /r <ip> <port> /port <p>     closes port p: "Success"
// A hub or port it does not have is answered with an error line.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UsbHubTool
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]).ToLowerInvariant();
            string stateFile = Environment.GetEnvironmentVariable("USBHUB_STATE") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usbhub.json");
            JObject state = File.Exists(stateFile) ? JObject.Parse(File.ReadAllText(stateFile)) : new JObject { ["hubs"] = new JObject() };

            int r = Array.FindIndex(args, a => a.Equals("/r", StringComparison.OrdinalIgnoreCase));
            if (r < 0 || r + 2 >= args.Length)
            {
                Console.WriteLine($"Error: usage: {command} /r <ip> <port> [/port <port>]");
                return 2;
            }
            string address = args[r + 1] + ":" + args[r + 2];
            if (!(state["hubs"]?[address] is JObject hub))
            {
                Console.WriteLine($"Error: no hub answers at {address}");
                return 3;
            }
            int count = (int)hub["ports"];
            JArray open = hub["open"] as JArray ?? (JArray)(hub["open"] = new JArray());

            if (command == "top")
            {
                Console.WriteLine($"Hub {address}");
                Console.WriteLine($"NumSpec: {count}");
                for (int i = 1; i <= count; i++)
                {
                    Console.WriteLine($"Port {i}: {(open.Any(p => (string)p == i.ToString()) ? "open" : "closed")}");
                }
                return 0;
            }

            int p = Array.FindIndex(args, a => a.Equals("/port", StringComparison.OrdinalIgnoreCase));
            string port = p >= 0 && p + 1 < args.Length ? args[p + 1] : null;
            if (!int.TryParse(port, out int number) || number < 1 || number > count)
            {
                Console.WriteLine($"Error: hub {address} has no port {port}");
                return 4;
            }
            JToken current = open.FirstOrDefault(t => (string)t == port);
            switch (command)
            {
                case "setport":
                    if (current == null)
                    {
                        open.Add(port);
                    }
                    break;
                case "cusport":
                    current?.Remove();
                    break;
                default:
                    Console.WriteLine($"Error: unknown command {command}");
                    return 2;
            }
            File.WriteAllText(stateFile, state.ToString());
            Console.WriteLine($"Port {port}: {(command == "setport" ? "open" : "closed")}");
            Console.WriteLine("Success");
            return 0;
        }
    }
}
