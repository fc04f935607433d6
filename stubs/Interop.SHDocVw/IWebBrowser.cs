// Stand-in for the declarations of Interop.SHDocVw.dll (Internet Explorer's type library, shdocvw.dll)
// that 012's IWebBrowserApp/IWebBrowser2 derive from and the IE code uses: IWebBrowser, the shell
// window list and the InternetExplorer/WebBrowser coclasses. They are dispatch interfaces, so each call
// goes to IE through IDispatch by its DispId, and the coclasses are created by their CLSIDs: IE answers
// them on Windows; elsewhere there is no such COM server.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_LOADED = 2,
        READYSTATE_INTERACTIVE = 3,
        READYSTATE_COMPLETE = 4,
    }

    [ComImport, Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser
    {
        [DispId(100)] void GoBack();
        [DispId(101)] void GoForward();
        [DispId(104)] void Navigate([In, MarshalAs(UnmanagedType.BStr)] string URL, [In, Optional] ref object Flags, [In, Optional] ref object TargetFrameName, [In, Optional] ref object PostData, [In, Optional] ref object Headers);
        [DispId(-550)] void Refresh();
        [DispId(106)] void Stop();
        [DispId(203)] object Document { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(210)] string LocationName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(211)] string LocationURL { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Only Count and the enumerator are declared here; the SHDocVw interface also has Item and the
    /// window registration methods, which this stub cannot reach.
    /// </summary>
    [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellWindows : IEnumerable
    {
        [DispId(0x60020000)] int Count { get; }
        [DispId(-4)] new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), CoClass(typeof(ShellWindowsClass))]
    public interface ShellWindows : IShellWindows
    {
    }

    [ComImport, Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39"), ClassInterface(ClassInterfaceType.None)]
    public class ShellWindowsClass : IShellWindows, ShellWindows
    {
        [DispId(0x60020000)]
        public virtual extern int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }

        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern IEnumerator GetEnumerator();
    }

    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), CoClass(typeof(InternetExplorerClass))]
    public interface InternetExplorer : IWebBrowser2
    {
    }

    [ComImport, Guid("0002DF01-0000-0000-C000-000000000046"), ClassInterface(ClassInterfaceType.None)]
    public class InternetExplorerClass : IWebBrowser2, InternetExplorer
    {
        [DispId(100)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void GoBack();
        [DispId(101)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void GoForward();
        [DispId(104)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void Navigate([In, MarshalAs(UnmanagedType.BStr)] string URL, [In, Optional] ref object Flags, [In, Optional] ref object TargetFrameName, [In, Optional] ref object PostData, [In, Optional] ref object Headers);
        [DispId(-550)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void Refresh();
        [DispId(106)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void Stop();
        [DispId(203)] public virtual extern object Document { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(210)] public virtual extern string LocationName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(211)] public virtual extern string LocationURL { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(300)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void Quit();
        [DispId(0)] public virtual extern string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(-515)] public virtual extern int HWND { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [DispId(400)] public virtual extern string FullName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(402)] public virtual extern bool Visible { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
        [DispId(500)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] public virtual extern void Navigate2([In, MarshalAs(UnmanagedType.Struct)] ref object URL, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Flags, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object TargetFrameName, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object PostData, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Headers);
        [DispId(-525)] public virtual extern tagREADYSTATE ReadyState { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        [DispId(551)] public virtual extern bool Silent { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }
    }

    /// <summary>
    /// Without a CoClass attribute, new WebBrowser() does not compile against this stub; the
    /// interop assembly pairs it with a WebBrowserClass coclass.
    /// </summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface WebBrowser : IWebBrowser2
    {
    }
}
