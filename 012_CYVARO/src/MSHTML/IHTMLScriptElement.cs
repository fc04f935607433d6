/*
 * Lets .NET read or replace the source text of a script element through IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSHTML
{
    [ComImport]
    [Guid("3050F28B-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLScriptElement
    {
        /// <summary>
        /// Both accessors share DispId 1006 and pass the text as a BSTR; setting it replaces the
        /// whole script body.
        /// </summary>
        [DispId(1006)]
        string text
        {
            [DispId(1006)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1006)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
    }
}
