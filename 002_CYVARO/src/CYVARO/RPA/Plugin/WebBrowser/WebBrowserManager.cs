using System.Collections.Generic;
using CYVARO.RPA.WebBrowser.Common;

namespace CYVARO.RPA.Plugin.WebBrowser
{
    /// <summary>
    /// The browser drivers BrowserAction picks from by GuiType: one IActionBase of each kind the
    /// PluginLoader finds in the packages it loads (ChromeAction, EdgeAction, FireFoxAction ...).
    /// </summary>
    public class WebBrowserManager
    {
        public static WebBrowserManager Info { get; } = new WebBrowserManager();

        public List<IActionBase> ActionBase { get; } = new List<IActionBase>();
    }
}
