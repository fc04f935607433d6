/*
 * Late-bound view of a web browser application that can quit it, read its window handle,
 * executable path and name, and show or hide it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace SHDocVw
{
    [DefaultMember("Name")]
    [ComImport]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowserApp : IWebBrowser
    {
        [DispId(300)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Quit();

        /// <summary>
        /// HWND arrives as an int; wrap it with new IntPtr(value) before passing it to Win32 calls
        /// such as PostMessage.
        /// </summary>
        [DispId(-515)]
        int HWND
        {
            [DispId(-515)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(400)]
        string FullName
        {
            [DispId(400)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(402)]
        bool Visible
        {
            [DispId(402)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(402)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        /// <summary>
        /// DispId 0 makes Name the default member, as DefaultMember declares.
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
