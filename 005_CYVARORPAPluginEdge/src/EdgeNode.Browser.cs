using System.Diagnostics;
using System.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// What of EdgeNode is Edge's own: the kinds it tags, its window and process names and its
    /// check for the extension and its host. The 360se plugin (021) compiles this part's node, tab,
    /// element and driver into its own assembly with its own file in place of this one
    /// (021 src/Chrome360Node.cs).
    /// </summary>
    internal partial class EdgeNode
    {
        /// <summary>The kind the node, the selectors it builds and its errors carry.</summary>
        internal const eGuiType BrowserGuiType = eGuiType.Edge;

        /// <summary>The kind BrowserAction picks the driver (EdgeAction) by.</summary>
        internal const eGuiType DriverGuiType = eGuiType.EDGE;

        /// <summary>The end of the browser window's title and the browser's process name, by which the window lookups find it.</summary>
        internal const string WindowTitleSuffix = " - Microsoft\u200B Edge";
        internal const string BrowserProcessName = "msedge";

        /// <summary>
        /// 判断Edge是否可以运行
        /// </summary>
        public static void IsExecution()
        {
            // Edge records installed extensions as subkeys of this registry path. A missing key
            // gives an empty list, which means the extension is not installed.
            var subkey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Edge\\Extensions")?.GetSubKeyNames() ?? new string[0];

            if (subkey.Contains("badpelibibaolgkipoeccipldjmmbocd"))
            {
                // The extension needs its native messaging host process. Without it, commands
                // cannot reach the browser.
                var processes = Process.GetProcessesByName("CYVARO.RPA.NativeMessagingHostEdge");
                if (processes.Length == 0)
                {
                    throw new EdgeException(eErrorMessageType.UIAEdgeWebdriverNotRunning);
                }
            }
            else
            {
                throw new EdgeException(eErrorMessageType.UIAEdgeWebdriverNotExist);
            }
        }
    }
}
