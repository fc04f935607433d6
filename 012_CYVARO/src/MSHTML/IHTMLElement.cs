/*
 * Describes an HTML element for IDispatch calls, covering its attributes, identity, place in the
 * tree, markup and text. Members typed dynamic are bound only at run time, so misuse of them shows
 * up as a runtime error rather than a compile error.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MSHTML
{
    [ComImport]
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        /// <summary>
        /// When lFlags is omitted, setAttribute passes 1 while getAttribute passes 0, so the two
        /// calls do not use the same flag by default.
        /// </summary>
        [DispId(-2147417611)] void setAttribute([In, MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In, MarshalAs(UnmanagedType.Struct)] object AttributeValue, [In] int lFlags = 1);
        [DispId(-2147417610)] dynamic getAttribute([In, MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] int lFlags = 0);
        [DispId(-2147417111)] string className { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(-2147417108)] string tagName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(-2147418104)] IHTMLElement parentElement { get; }
        [DispId(-2147417094)] dynamic document { get; }
        [DispId(-2147417084)] string outerHTML { [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(-2147417086)] string innerHTML { [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(-2147417078)] bool isTextEdit { get; }
        [DispId(-2147417075)] dynamic children { get; }
        [DispId(-2147417093)] void scrollIntoView([In, Optional, MarshalAs(UnmanagedType.Struct)] object varargStart);

        /// <summary>
        /// Getter and setter share the property's DispId; IDispatch tells a read from a write by
        /// the invoke kind, not by the id.
        /// </summary>
        [DispId(-2147417110)]
        string id
        {
            [DispId(-2147417110)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147417110)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
        /// <summary>
        /// Assigning innerText replaces the element's content with plain text;
        /// TransferExecutorMessage uses this to pass a message into the page.
        /// </summary>
        [DispId(-2147417085)]
        string innerText
        {
            [DispId(-2147417085)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147417085)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }
    }
}
