// Stand-in for the Windows service AppXSvc as 009's VerifyEnvironment looks for it: a process named
// AppXSVC, and the service's key under HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services, listed
// by its name. `AppXSVC.exe --install` writes that key (in Mono's registry), `--uninstall` removes it;
// without an argument it runs, doing nothing, until Control+C or the end of the process.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace AppXSVC
{
    internal static class Program
    {
        private const string Key = @"SYSTEM\CurrentControlSet\Services\AppXSvc";

        private static int Main(string[] args)
        {
            // Mono keeps each key as a folder named in lower case and lists subkeys by their folder
            // names, so there the service's folder is given its name as Windows lists it.
            string store = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")
                ?? Path.Combine(Path.GetDirectoryName(RuntimeEnvironment.SystemConfigurationFile), "..", "registry");
            string folder = Path.Combine(store, "LocalMachine", "system", "currentcontrolset", "services");
            bool mono = Type.GetType("Mono.Runtime") != null;
            if (args.Length > 0 && args[0] == "--install")
            {
                Registry.LocalMachine.CreateSubKey(Key).Close();
                if (mono && Directory.Exists(Path.Combine(folder, "appxsvc")))
                {
                    if (Directory.Exists(Path.Combine(folder, "AppXSvc")))
                        Directory.Delete(Path.Combine(folder, "appxsvc"), true);
                    else
                        Directory.Move(Path.Combine(folder, "appxsvc"), Path.Combine(folder, "AppXSvc"));
                }
                return 0;
            }
            if (args.Length > 0 && args[0] == "--uninstall")
            {
                Registry.LocalMachine.DeleteSubKeyTree(Key, false);
                if (mono && Directory.Exists(Path.Combine(folder, "AppXSvc")))
                    Directory.Delete(Path.Combine(folder, "AppXSvc"), true);
                return 0;
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine("AppXSVC running");
            stop.WaitOne();
            return 0;
        }
    }
}
