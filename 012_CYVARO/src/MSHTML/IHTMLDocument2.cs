/*
 * Gives .NET late-bound access to an HTML document through IDispatch. Each member is found by its
 * DispId rather than by slot order, and strings are marshaled as BSTRs in both directions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSHTML
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        [DispId(1004)] IHTMLElement body { get; }
        [DispId(1012)] string title { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(1025)] string url { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(1030)] string cookie { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(1034)] IHTMLWindow2 parentWindow { get; }
        [DispId(1067)] IHTMLElement createElement([In, MarshalAs(UnmanagedType.BStr)] string eTag);
        [DispId(1068)] IHTMLElement elementFromPoint([In] int x, [In] int y);

        /// <summary>
        /// readyState comes back as text, unlike the numeric tagREADYSTATE returned by the
        /// browser's ReadyState.
        /// </summary>
        [DispId(1018)] string readyState { [DispId(1018), MethodImpl(MethodImplOptions.InternalCall)]
[return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
