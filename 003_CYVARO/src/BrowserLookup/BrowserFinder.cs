using System;
using MSHTML;
using SHDocVw;
using IServiceProvider = CYVARO.RPA.Plugin.IE.Core.IServiceProvider;

namespace BrowserLookup
{
    public static class BrowserFinder
    {
        /// <summary>
        /// The IE browser showing the document, asked of its window's service provider (SWebBrowserApp),
        /// as SwitchIEWebbrowser does.
        /// </summary>
        public static IWebBrowser2 GetParentWindow(IHTMLDocument2 document)
        {
            IServiceProvider serviceProvider = document.parentWindow as IServiceProvider;
            Guid serviceGuid = typeof(IWebBrowserApp).GUID;
            Guid interfaceGuid = typeof(IWebBrowser2).GUID;
            object browser;
            serviceProvider.QueryService(ref serviceGuid, ref interfaceGuid, out browser);
            return browser as IWebBrowser2;
        }
    }
}
