using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using FlaUI.Core.AutomationElements;

namespace CYVARO.RPA
{
    /// <summary>
    /// The process an element belongs to, as the selector items record it: a packaged (immersive)
    /// app by its user model id, any other by its executable path and process name.
    /// </summary>
    public class ProcessInfo
    {
        public bool IsImmersiveProcess { get; set; }

        public string ApplicationUserModelId { get; set; }

        public string Filename { get; set; }

        public string ProcessName { get; set; }
    }

    /// <summary>
    /// What 020's selector items and UIANode read from a FlaUI element beyond FlaUI's own members:
    /// its process (GetProcessInfo) and the depth a point scan found it at (ScanLevel).
    /// </summary>
    public static class AutomationElementExtensions
    {
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("user32.dll")]
        private static extern bool IsImmersiveProcess(IntPtr hProcess);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetApplicationUserModelId(IntPtr hProcess, ref uint applicationUserModelIdLength, StringBuilder applicationUserModelId);

        private static readonly ConditionalWeakTable<AutomationElement, StrongBox<int>> scanLevels = new ConditionalWeakTable<AutomationElement, StrongBox<int>>();

        public static ProcessInfo GetProcessInfo(this AutomationElement element)
        {
            int processId = element.Properties.ProcessId.Value;
            Process process = Process.GetProcessById(processId);
            ProcessInfo info = new ProcessInfo { ProcessName = process.ProcessName };
            IntPtr hProcess = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            try
            {
                info.IsImmersiveProcess = hProcess != IntPtr.Zero && IsImmersiveProcess(hProcess);
                if (info.IsImmersiveProcess)
                {
                    uint length = 256;
                    StringBuilder id = new StringBuilder((int)length);
                    if (GetApplicationUserModelId(hProcess, ref length, id) == 0)
                    {
                        info.ApplicationUserModelId = id.ToString();
                    }
                }
                else
                {
                    info.Filename = process.MainModule.FileName;
                }
            }
            finally
            {
                if (hProcess != IntPtr.Zero)
                {
                    CloseHandle(hProcess);
                }
            }
            return info;
        }

        extension(AutomationElement element)
        {
            /// <summary>The depth below the scan's start element (UIANode.ScanSmallerElement), 0 until set.</summary>
            public int ScanLevel
            {
                get => scanLevels.TryGetValue(element, out StrongBox<int> level) ? level.Value : 0;
                set => scanLevels.GetValue(element, e => new StrongBox<int>()).Value = value;
            }
        }
    }
}
