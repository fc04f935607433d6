/*
 * Late-bound view of a collection of frames, giving their count and access by index.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MSHTML
{
    [ComImport]
    [DefaultMember("item")]
    [Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLFramesCollection2
    {
        [DispId(1001)] int length { get; }

        /// <summary>
        /// DispId 0 makes item the default member, matching DefaultMember, and the index travels by
        /// reference as a VARIANT.
        /// </summary>
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object item([MarshalAs(UnmanagedType.Struct), In] ref object pvarIndex);
    }
}
