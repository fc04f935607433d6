using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// Win32 的窗口、句柄和缩放调用 the plugins make (user32, kernel32, gdi32).
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Fields follow Win32 order. Right and Bottom lie just past the rectangle, so the width is
        /// Right - Left.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error explain a zero handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindowEx(int hwndParent, int hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>屏幕横向 DPI: 96 at 100%.</summary>
        public static float GetHorizontalScale()
        {
            // Returns DPI, not a ratio: divide by 96 for the scale, so 144 means 1.5. A process
            // that is not DPI-aware reads 96 at any setting.
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                return screen.DpiX;
            }
        }

        /// <summary>屏幕横向缩放: physical desktop width (DESKTOPHORZRES) over logical width (HORZRES).</summary>
        public static float ScaleX => Scale(118, 8);

        /// <summary>屏幕纵向缩放: DESKTOPVERTRES over VERTRES.</summary>
        public static float ScaleY => Scale(117, 10);

        /// <summary>
        /// For a process that is not DPI-aware at 150%, 2880 physical over 1920 logical gives 1.5.
        /// A DPI-aware process sees both values equal and gets 1.
        /// </summary>
        private static float Scale(int physicalIndex, int logicalIndex)
        {
            // This is the whole screen's DC; finally hands it back whatever GetDeviceCaps returns.
            IntPtr hdc = GetDC(IntPtr.Zero);
            try
            {
                return GetDeviceCaps(hdc, physicalIndex) / (float)GetDeviceCaps(hdc, logicalIndex);
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, hdc);
            }
        }
    }
}
