using System;
using MSHTML;

namespace CYVARO.RPA.Plugin.IE.Core
{
    /// <summary>
    /// The script-callable window of a page or frame, asked of the window's service provider (the way
    /// IeDocumentFinder.GetDocumentFromWindow reaches a frame's document).
    /// </summary>
    public static class FindWebWindow
    {
        public static IHTMLWindow2 WebWindow(IHTMLWindow2 window)
        {
            IServiceProvider serviceProvider = window as IServiceProvider;
            Guid serviceGuid = typeof(IHTMLWindow2).GUID;
            object w2Object;
            serviceProvider.QueryService(ref serviceGuid, ref serviceGuid, out w2Object);
            return w2Object as IHTMLWindow2;
        }

        /// <summary>The window the document is shown in.</summary>
        public static IHTMLWindow2 WebDocumentWindow(HTMLDocument document)
        {
            return WebWindow(document.parentWindow);
        }

        /// <summary>The window holding the document's window as a frame; a top page's is its own.</summary>
        public static IHTMLWindow2 WebParentWindow(HTMLDocument document)
        {
            return WebWindow(document.parentWindow.parent);
        }

        public static IHTMLWindow2 WebFrameWindow(IHTMLFrameBase2 frame)
        {
            return WebWindow(frame.contentWindow);
        }
    }
}
