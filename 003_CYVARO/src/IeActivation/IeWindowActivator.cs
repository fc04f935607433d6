using System;
using CYVARO.RPA.IE;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace IeActivation
{
    /// <summary>
    /// Brings an IE window to the front, as SwitchIEWebbrowser.DoSwitchWindow does.
    /// </summary>
    public class IeWindowActivator
    {
        private readonly IntPtr hWnd;

        public IeWindowActivator(IntPtr hWnd)
        {
            this.hWnd = hWnd;
        }

        public void Focus(string url)
        {
            NLogger.Default.Trace(string.Format("IeWindowActivator {0} {1}", hWnd, url));
            new SwitchIEWebbrowser().DoSwitchWindow(hWnd);
        }
    }
}
