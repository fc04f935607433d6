/*
 * Exposes the DOM event's initEvent through IDispatch, so the call binds by DispId 1009 and the
 * event type string crosses as a BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSHTML
{
    [ComImport()]
    [Guid("305104BA-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDOMEvent
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1009)]
        void initEvent([MarshalAs(UnmanagedType.BStr)] [In] string eventType, [In] bool canBubble, [In] bool cancelable);
    }
}
