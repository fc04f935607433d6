using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SHDocVw
{
    [DefaultMember("Name")]
    [ComImport]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    public interface IWebBrowserApp : IWebBrowser
    {
        /// <summary>
        /// Name is DispId 0 and the default member here, as in IWebBrowser2.
        /// </summary>
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
