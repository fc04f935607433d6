using System;
using System.Runtime.InteropServices;

namespace CYVARO.RPA.Plugin.IE.Core
{
    /// <summary>
    /// COM IServiceProvider of an IE window: asked for the window itself (IHTMLWindow2 as service and
    /// interface) it gives the window past the cross-frame checks, and for SWebBrowserApp the browser.
    /// </summary>
    [ComImport]
    [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }
}
