using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSHTML
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        /// <summary>
        /// Read-only load state string.
        /// </summary>
        [DispId(1018)] string readyState { [DispId(1018), MethodImpl(MethodImplOptions.InternalCall)]
[return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
