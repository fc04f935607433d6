using System.Runtime.InteropServices;

namespace CYVARO.RPA.IE
{
    /// <summary>
    /// The Win32 RECT that GetWindowRect fills for the IE windows (SwitchIEWebbrowser, IEBrowser).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HTMLRectEX
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// The Win32 RECT of the browser window that IEBrowser keeps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WebBrowserRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
