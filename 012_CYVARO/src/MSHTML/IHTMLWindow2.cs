/*
 * Late-bound view of a browser window that reaches its parent, frames, document and screen, and
 * can run script inside it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MSHTML
{
    [ComImport]
    [Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    [DefaultMember("item")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLWindow2 : IHTMLFramesCollection2
    {
        [DispId(12)] IHTMLWindow2 parent { get; }
        [DispId(1100)] FramesCollection frames { get; }
        [DispId(1151)] IHTMLDocument2 document { get; }
        [DispId(1156)] IHTMLScreen screen { get; }
        /// <summary>
        /// language defaults to "JScript" when omitted; the result comes back as dynamic and is
        /// bound at run time.
        /// </summary>
        [DispId(1165)] dynamic execScript([In, MarshalAs(UnmanagedType.BStr)] string code, [In, MarshalAs(UnmanagedType.BStr)] string language = "JScript");

        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object item([MarshalAs(UnmanagedType.Struct)] [In] ref object pvarIndex);
    }
}
