using System.Runtime.InteropServices;

namespace CYVARO.RPA
{
    /// <summary>
    /// The Win32 POINT that GetCursorPos fills (IEBrowser, WindowTextInput).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
