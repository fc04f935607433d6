using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using FlaUI.Core.Input;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>Starts a program from a command line through kernel32 CreateProcess.</summary>
    public static class WindowCreateProcess
    {
        /// <summary>
        /// The command line goes to CreateProcess as it is, so an unquoted program path with spaces
        /// (a browser path read from the registry) is resolved by Windows' own rules.
        /// </summary>
        public static void CreateProcess(string commandLine)
        {
            var startupInfo = new UtilityNativeMethods.STARTUPINFO();
            startupInfo.cb = System.Runtime.InteropServices.Marshal.SizeOf(startupInfo);
            if (!UtilityNativeMethods.CreateProcess(null, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null,
                ref startupInfo, out UtilityNativeMethods.PROCESS_INFORMATION processInfo))
            {
                throw new Win32Exception();
            }
            UtilityNativeMethods.CloseHandle(processInfo.hThread);
            UtilityNativeMethods.CloseHandle(processInfo.hProcess);
        }
    }

    /// <summary>Lists the desktop's top-level windows (user32 EnumWindows).</summary>
    public static class GetWindowHandle
    {
        public struct WindowInfo
        {
            public IntPtr hWnd;
            public string szWindowName;
            public string szClassName;
        }

        public static List<WindowInfo> GetAllDesktopWindows()
        {
            var windows = new List<WindowInfo>();
            UtilityNativeMethods.EnumWindows((hWnd, lParam) =>
            {
                windows.Add(new WindowInfo { hWnd = hWnd, szWindowName = GetText(hWnd), szClassName = GetClass(hWnd) });
                return true;
            }, IntPtr.Zero);
            return windows;
        }

        internal static string GetText(IntPtr hWnd)
        {
            var text = new StringBuilder(256);
            UtilityNativeMethods.GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        internal static string GetClass(IntPtr hWnd)
        {
            var text = new StringBuilder(256);
            UtilityNativeMethods.GetClassName(hWnd, text, text.Capacity);
            return text.ToString();
        }
    }

    /// <summary>Window titles found by window class and screen point (user32).</summary>
    public static class WindowsByClassFinder
    {
        /// <summary>The titles of the visible top-level windows of that class whose area holds the point.</summary>
        public static IEnumerable<string> WindowTitlesForClass(string className, Point point)
        {
            foreach (GetWindowHandle.WindowInfo window in GetWindowHandle.GetAllDesktopWindows())
            {
                if (window.szClassName == className && UtilityNativeMethods.IsWindowVisible(window.hWnd)
                    && UtilityNativeMethods.GetWindowRect(window.hWnd, out UtilityNativeMethods.RECT rect)
                    && Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom).Contains(point))
                {
                    yield return window.szWindowName;
                }
            }
        }

        /// <summary>The title of the top-level window under the point.</summary>
        public static string WindowTitlesForClass(Point point)
        {
            return GetWindowHandle.GetText(UiCommon.GetRootWindow(point));
        }
    }

    /// <summary>Types text as keyboard input (FlaUI's SendInput keyboard).</summary>
    public static class KeyboardSimulate
    {
        public static void KeyboardSimulateInput(string text)
        {
            Keyboard.Type(text);
        }
    }
}
