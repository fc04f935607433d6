using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// Window, process and clipboard helpers the plugins share. Window members call user32; the UI
    /// Automation entry point is FlaUI's UIA3.
    /// </summary>
    public static class UiCommon
    {
        private static UIA3Automation _uiaAutomation;

        /// <summary>The shared UIA3 automation object (created on first use).</summary>
        public static UIA3Automation UIAAutomation => _uiaAutomation ?? (_uiaAutomation = new UIA3Automation());

        /// <summary>The UI Automation view a caller asks for (SAP sets ControlView).</summary>
        public static UIAModeType UIAMode { get; set; }

        public static IntPtr GetForegroundWindow() => UtilityNativeMethods.GetForegroundWindow();

        public static bool SetForegroundWindow(IntPtr hWnd) => UtilityNativeMethods.SetForegroundWindow(hWnd);

        public static IntPtr WindowFromPoint(Point point) => UtilityNativeMethods.WindowFromPoint(new UtilityNativeMethods.POINT { X = point.X, Y = point.Y });

        /// <summary>The top-level window that holds the window under the point.</summary>
        public static IntPtr GetRootWindow(Point point) => UtilityNativeMethods.GetAncestor(WindowFromPoint(point), UtilityNativeMethods.GA_ROOT);

        /// <summary>Restores the window if it is minimized, shows it and brings it to the front.</summary>
        public static void ForceShow(IntPtr hWnd)
        {
            UtilityNativeMethods.ShowWindow(hWnd, UtilityNativeMethods.IsIconic(hWnd) ? UtilityNativeMethods.SW_RESTORE : UtilityNativeMethods.SW_SHOW);
            UtilityNativeMethods.BringWindowToTop(hWnd);
            UtilityNativeMethods.SetForegroundWindow(hWnd);
        }

        public static string GetProcessName(int processId) => Process.GetProcessById(processId).ProcessName;

        /// <summary>The name of the process that owns the window.</summary>
        public static string GetProcessName(IntPtr hWnd)
        {
            UtilityNativeMethods.GetWindowThreadProcessId(hWnd, out uint processId);
            return GetProcessName((int)processId);
        }

        public static string GetProcessFullPath(int processId) => Process.GetProcessById(processId).MainModule.FileName;

        /// <summary>The processes of that name in this process's session (the signed-in user's desktop).</summary>
        public static Process[] GetProcessesBySessionId(string processName)
        {
            int sessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(processName).Where(p => p.SessionId == sessionId).ToArray();
        }

        /// <summary>The processes of that name; with onlyCurrentUser, those the current user owns.</summary>
        public static Process[] GetProcessesByName(string processName, bool onlyCurrentUser)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return onlyCurrentUser ? processes.Where(p => GetProcessOwner(p.Id) == Environment.UserName).ToArray() : processes;
        }

        private static string GetProcessOwner(int processId)
        {
            using (var searcher = new System.Management.ManagementObjectSearcher("Select * From Win32_Process Where ProcessID = " + processId))
            {
                foreach (System.Management.ManagementObject process in searcher.Get())
                {
                    var owner = new string[] { string.Empty, string.Empty };
                    if (Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) == 0)
                    {
                        return owner[0];
                    }
                }
            }
            return null;
        }

        /// <summary>Whether the executable's PE header names a 64-bit machine (x64 or ARM64).</summary>
        public static bool IsExe64Bit(string exePath)
        {
            using (var reader = new BinaryReader(File.OpenRead(exePath)))
            {
                reader.BaseStream.Position = 0x3C;
                reader.BaseStream.Position = reader.ReadInt32() + 4;
                ushort machine = reader.ReadUInt16();
                return machine == 0x8664 || machine == 0xAA64;
            }
        }

        public static void RunProcess(string fileName, string arguments, bool waitForExit)
        {
            using (Process process = Process.Start(fileName, arguments))
            {
                if (waitForExit)
                {
                    process.WaitForExit();
                }
            }
        }

        /// <summary>Copies the file into the folder under its own name.</summary>
        public static void CopyFileToDir(string filePath, string dirPath, bool overwrite)
        {
            File.Copy(filePath, Path.Combine(dirPath, Path.GetFileName(filePath)), overwrite);
        }

        /// <summary>
        /// Pastes the text through the clipboard into the focused control: isReplace 0 first selects
        /// everything (Ctrl+A) so the paste replaces it, any other value pastes at the caret. A
        /// window title, when given, names the window brought to the front first.
        /// </summary>
        public static void ClipboardPaste(string text, int isReplace, string windowTitle = "")
        {
            RunSta(() => Clipboard.SetText(text));
            if (!string.IsNullOrEmpty(windowTitle))
            {
                ForceShow(UtilityNativeMethods.FindWindow(null, windowTitle));
            }
            if (isReplace == 0)
            {
                Keyboard.TypeSimultaneously(VirtualKeyShort.CONTROL, VirtualKeyShort.KEY_A);
            }
            Keyboard.TypeSimultaneously(VirtualKeyShort.CONTROL, VirtualKeyShort.KEY_V);
        }

        public static void ClipboardSetImage(Image image)
        {
            RunSta(() => Clipboard.SetImage(image));
        }

        /// <summary>The clipboard needs a single-threaded apartment.</summary>
        private static void RunSta(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
        }
    }
}
