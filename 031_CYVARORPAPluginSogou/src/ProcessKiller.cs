/*
 * Force-closes a program by its image name in two rounds. GetParentIds asks WMI's Win32_Process
 * for each process with that image name and maps its process id to its parent id. GetParentName
 * keeps the distinct parents that are still running under the given process name. KillProcess ends
 * those parents with one taskkill call, pauses one second, then runs taskkill /IM on the image
 * name itself, waiting at most three seconds on each taskkill run.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text;

namespace CYVARO.RPA.Plugin.Sogou
{
    class ProcessKiller
    {
        /// <summary>
        /// Returns the parent ids whose running process is named processName. Process.ProcessName
        /// carries no extension, so image "SogouExplorer.exe" pairs with name "SogouExplorer".
        /// Distinct collapses siblings that share a parent, so each parent is looked up once. A
        /// process whose parent id was missing is mapped to itself, so it can match on its own
        /// name.
        /// </summary>
        public static List<uint> GetParentName(string processIMGName, String processName)
        {
            var ids = GetParentIds(processIMGName).Values.Distinct().ToList();
            List<uint> ismatch = new List<uint>();

            foreach(var id in ids)
            {
                // GetProcessById throws if a parent has already exited; such parents are skipped.
                try
                {
                    Process process = Process.GetProcessById((int)id);
                    if(process.ProcessName == processName)
                    {
                        ismatch.Add(id);
                    }
                }
                catch (ArgumentException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
            return ismatch;
        }

        public static void KillProcess(String processIMGName,String processName)
        {
            var ids = GetParentName(processIMGName,processName);
            // With no matching parent the first taskkill is skipped, but the pause and the
            // image-name kill below still run.
            if(ids.Count > 0)
            {
                StringBuilder arguments = new StringBuilder();
                arguments.Append("/F ");
                foreach (var id in ids)
                {
                    // Each id adds its own /PID switch, so ids 120 and 340 give "/F /PID 120 /PID
                    // 340 ".
                    arguments.Append("/PID ").Append(id).Append(' ');
                }
                Process killer = new Process
                {
                    StartInfo =
                     {
                         FileName = "taskkill",
                         Arguments = arguments.ToString(),
                         UseShellExecute = false,
                         RedirectStandardInput = true,
                         RedirectStandardOutput = true,
                         RedirectStandardError = true,
                         CreateNoWindow = true
                     }
                 };

                killer.Start();
                killer.WaitForExit(3000);

            }
            
            
            System.Threading.Thread.Sleep(1000);

            Process killer2 = new Process
            {
                StartInfo =
                     {
                         FileName = "taskkill",
                         Arguments = "/F /IM \"" + (processIMGName ?? "").Replace("\"", "") + "\"",
                         UseShellExecute = false,
                         RedirectStandardInput = true,
                         RedirectStandardOutput = true,
                         RedirectStandardError = true,
                         CreateNoWindow = true
                     }
            };

            killer2.Start();
            killer2.WaitForExit(3000);



        }
        private static Dictionary<uint, uint> GetParentIds(string processImgName)
        {
            var ret = new Dictionary<uint, uint>();

            // Backslashes and single quotes are escaped for the WQL string literal, so O'x.exe is
            // queried as O\'x.exe.
            var safeName = (processImgName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            var q = string.Format("SELECT ParentProcessId,ProcessId,Name FROM Win32_Process WHERE Name = '{0}'", safeName);

            using (var searcher = new ManagementObjectSearcher("root\\CIMV2", q))
            using (var collection = searcher.Get())
                foreach (var obj in collection)
                {
                    // Keying by ProcessId keeps one entry per process.
                    var id = (uint)obj["ProcessId"];
                    var temp = obj["ParentProcessId"];
                    uint pid = 0;

                    if (temp != null)
                    {
                        // A parent id that doesn't parse as uint leaves that process out of the
                        // map.
                        if (uint.TryParse(temp.ToString(), out pid))
                            ret[id] = pid;
                    }
                    else
                        ret[id] = id; //未查询到父id

                }

            return ret;
        }

    }
}
