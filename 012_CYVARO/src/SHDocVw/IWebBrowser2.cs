/*
 * Extends the browser application interface with navigation, load state, access to the loaded
 * document and silent mode, all called through IDispatch by DispId.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SHDocVw
{
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [ComImport]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        /// <summary>
        /// Every argument is a VARIANT passed by reference; only URL is required, and omitted
        /// optional ones are sent as missing values.
        /// </summary>
        [DispId(500)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Navigate2([In, MarshalAs(UnmanagedType.Struct)] ref object URL, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Flags, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object TargetFrameName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object PostData, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Headers);

        [DispId(-525)]
        tagREADYSTATE ReadyState
        {
            [DispId(-525)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Document is returned as a plain IDispatch object; casting it to an MSHTML interface such
        /// as IHTMLDocument2 queries the COM object for that interface.
        /// </summary>
        [DispId(203)]
        object Document
        {
            [DispId(203)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        /// Redeclares the inherited default member Name with the same DispId 0.
        /// </summary>
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(551)]
        bool Silent
        {
            [DispId(551)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(551)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }
}
