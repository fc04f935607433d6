/*
 * Finds the HTML documents held by browser windows in two ways: by walking Win32 window trees by
 * class name, or by listing the shell's browser objects through SHDocVw. In the window route,
 * FindIeServerWindow, GetIeServerWindows and GetChildServerWindows produce handles.
 * GetDocumentFromParent then searches each handle's descendants for the server class and asks that
 * window for its document through a registered message and ObjectFromLresult. FindDocument and the
 * other public lookups filter these documents, or the ShellWindows collection, by title or URL.
 * The only shared state is the static interface GUID passed to every ObjectFromLresult call.
 */
#region Using namespace
using System;
using System.Collections.Generic;
using System.Text;
using MSHTML;
using SHDocVw;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using WinOS = CYVARO.RPA.Plugin.Core;
using System.Drawing;
using System.Diagnostics;
using IeActivation;
using StringTables;
using CYVARO.RPA.Plugin.Core;
using System.Linq;
using CYVARO.RPA.Plugin.IE.Core;
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA;
#endregion Using namespace
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace IeDocumentLocator
{
    class IeDocumentFinder
    {
        /// <summary>
        /// Interface ID parsed once from string-table entry 7548 and passed by reference to every
        /// ObjectFromLresult call as the interface requested from the message result.
        /// </summary>
        private static Guid htmlDocumentGuid = new Guid(StringTable.zYTdN8Vcov(7548));

        /// <summary>
        /// Returns the window under a screen point; GetDocumentAtPoint queries that window
        /// directly, with no search of its descendants.
        /// </summary>
        [DllImport("user32", EntryPoint = "WindowFromPoint")]
        private static extern IntPtr WindowFromPoint(Point p);

        /// <summary>
        /// ANSI class-name query; callers pass a 128-character buffer, so a longer class name comes
        /// back cut short and can never equal the expected name.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassNameA")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder s, int nMaxCount);

        /// <summary>
        /// Because lParam is declared ref, the native call receives the address of the caller's
        /// IntPtr, and the callback writes its match back through that address. A callback return
        /// of 0 ends the enumeration early. A zero parent handle makes the function walk top-level
        /// windows instead.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnumChildWindows")]
        private static extern int EnumChildWindows(IntPtr hwnd, WindowEnumProc lpfn, ref IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageA")]
        private static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Returns success or failure; the reply from the target window arrives separately in
        /// lpdwResult.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageTimeoutA")]
        private static extern Int32 SendMessageTimeout(IntPtr hWnd, int Msg, int wParam, Int32 lParam, int fuFlags, int uTimeout, out Int32 lpdwResult);

        /// <summary>
        /// iA is the LRESULT from the registered message, and the object arrives in ppvObject.
        /// </summary>
        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult")]
        private static extern int ObjectFromLresult(int iA, ref Guid ri, int iB, ref IHTMLDocument2 ppvObject);

        /// <summary>
        /// Returns the first document whose title (when o equals entry 1192) or URL (when o equals
        /// entry 770) satisfies the comparison named by p against m; an empty o takes the first
        /// document found. Documents reached through window handles are tried before the shell
        /// browser windows. Any other value of o matches nothing in either pass, so the method
        /// returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLDocument2 FindDocument(string m = "", string o = "", string p = "equal", int v = 1)
        {
            foreach (IHTMLDocument2 z in GetAllDocuments())
            {
                if (z != null)
                {
                    string aa = z.title;
                    string ab = z.url;
                    // The comparer is rebuilt from p for each document; CormpareFactory decides
                    // what a mode name such as the default "equal" means.
                    var ac = CormpareFactory.GenerateStringMode(p);
                    if (o == StringTable.zYTdN8Vcov(1192))
                    {
                        // 页面标题
                        if (ac.Compare(aa,m))
                        {
                            return z;
                        }
                    }
                    if (o == StringTable.zYTdN8Vcov(770))
                    {
                        // 页面URL
                        if (ac.Compare(ab, m))
                        {
                            return z;
                        }
                    }
                    // An empty selector returns the first document that answered, in the handle
                    // order produced by GetIeServerWindows.
                    if (o == "")
                    {
                        // Active DOM
                        return z;
                    }
                }
            }

            // 使用IE Shell APIs来获取
            var browsers = new ShellWindowsClass().Cast<SHDocVw.IWebBrowser2>().ToList();
            // Reversing the ShellWindows list makes the last-listed browser the first one examined
            // in this pass.
            browsers.Reverse();
            NLogger.Default.Trace(string.Format(StringTable.zYTdN8Vcov(10326), browsers == null));
            // The same selector rules apply here, but each document comes from the browser's
            // Document property. The as-cast gives null when that object is not an IHTMLDocument2,
            // and that null is still returned as the match.
            foreach (var browser in browsers)
            {
                string title = browser.LocationName;
                string href = browser.LocationURL;
                NLogger.Default.Trace(StringTable.zYTdN8Vcov(10406) + title + StringTable.zYTdN8Vcov(10460) + href);

                var mode = CormpareFactory.GenerateStringMode(p);
                if (o == StringTable.zYTdN8Vcov(1192))
                {
                    if (mode.Compare(title, m))
                    {
                        return browser.Document as IHTMLDocument2;
                    }
                }
                else if (o == StringTable.zYTdN8Vcov(770))
                {
                    if (mode.Compare(href, m))
                    {
                        return browser.Document as IHTMLDocument2;
                    }
                }
                else if (o == "")
                {
                    // 默认为激活页面
                    return browser.Document as IHTMLDocument2;
                }
            }

            // Reached only when neither pass produced a match.
            return null;
        }

        /// <summary>
        /// Chooses one shell browser window, activates it and returns its document. With m set, the
        /// first window whose LocationName equals m or regex-matches it is taken. Every branch
        /// under a title match returns that window, so o does not change the choice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHTMLDocument2 FindDocumentByTitleOrUrl(string m, string o)
        {
            var browsers = new ShellWindowsClass().Cast<SHDocVw.IWebBrowser2>().ToList();
            if (!string.IsNullOrEmpty(m))
            {
                foreach (var browser in browsers)
                {
                    string title = browser.LocationName;
                    string href = browser.LocationURL;
                    // Exact equality is tested before the regex, so an m that contains regex
                    // metacharacters still finds a window with that literal title.
                    if (title == m)
                    {
                        if (href == o)
                        {
                            // The int HWND property is wrapped as an IntPtr for IeWindowActivator,
                            // and Focus is called with the window's URL before its document is
                            // returned.
                            new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                            return browser.Document as IHTMLDocument2;
                        }

                        PatternMatcher.RegexMatch(href, o);
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                    else if (PatternMatcher.RegexMatch(title, m))
                    {
                        if (href == o)
                        {
                            new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                            return browser.Document as IHTMLDocument2;
                        }

                        PatternMatcher.RegexMatch(href, o);
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                }
                foreach (var browser in browsers)
                {
                    string title = browser.LocationName;
                    string href = browser.LocationURL;

                    if (title == m)
                    {
                        if (href == o)
                        {
                            new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                            return browser.Document as IHTMLDocument2;
                        }

                        PatternMatcher.RegexMatch(href, o);
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                    else if (PatternMatcher.RegexMatch(title, m))
                    {
                        if (href == o)
                        {
                            new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                            return browser.Document as IHTMLDocument2;
                        }

                        PatternMatcher.RegexMatch(href, o);
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(o))
            {
                // With m empty and o set, the first window whose LocationURL equals o or
                // regex-matches it is chosen.
                foreach (var browser in browsers)
                {
                    string href = browser.LocationURL;
                    if (href == o)
                    {
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                    else if (
                        PatternMatcher.RegexMatch(href, o)
                    )
                    {
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                }
                foreach (var browser in browsers)
                {
                    string href = browser.LocationURL;
                    if (href == o)
                    {
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                    else if (
                        PatternMatcher.RegexMatch(href, o)
                    )
                    {
                        new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                        return browser.Document as IHTMLDocument2;
                    }
                }
            }
            else
            {
                // With both m and o empty, the first browser in ShellWindows order is activated
                // and returned; an empty collection falls through to null.
                foreach (var browser in browsers)
                {
                    new IeWindowActivator(new IntPtr(browser.HWND)).Focus(browser.LocationURL);
                    return browser.Document as IHTMLDocument2;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取单个IE窗口句柄。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IntPtr FindIeServerWindow()
        {
            // Three searches run in order, each only when the one before left no handle. The first
            // looks for a server-class child (entry 8712) of the shell window. The second follows
            // the chain entry 10520, then 10538, then 3966, and searches under it. The last scans
            // the container windows of every desktop window.
            IntPtr hWnd = IntPtr.Zero;
            var pc = GetShellWindowHandle();
            hWnd = WinOS.NativeMethods.FindWindowEx(pc,
                IntPtr.Zero,
                    StringTable.zYTdN8Vcov(8712),
                    null);
            NLogger.Default.Trace(string.Format(StringTable.zYTdN8Vcov(10474), hWnd));
            // 寻找特殊情况
            if (pc == IntPtr.Zero || hWnd == IntPtr.Zero)
            {
                // FindWindowEx with a zero parent searches top-level windows, so a failed step in
                // this chain makes the next lookup search the desktop instead of stopping.
                IntPtr desk = WinOS.NativeMethods.FindWindowEx(
                WinOS.NativeMethods.FindWindowEx(
                      WinOS.NativeMethods.FindWindow(
                          StringTable.zYTdN8Vcov(10520),
                          null
                  ),
                    IntPtr.Zero,
                    StringTable.zYTdN8Vcov(10538),
                    null
                ),
                    IntPtr.Zero,
                    StringTable.zYTdN8Vcov(3966),
                    null);
                IeDocumentFinder.WindowEnumProc callback = new IeDocumentFinder.WindowEnumProc(IeDocumentFinder.MatchServerClass);
                // MatchServerClass stores the first server-class descendant in desk; when there is
                // none, desk keeps the chain window.
                IeDocumentFinder.EnumChildWindows(desk, callback, ref desk);
                hWnd = WinOS.NativeMethods.FindWindowEx(desk,
                   IntPtr.Zero,
                       StringTable.zYTdN8Vcov(8712),
                       null);
                // When nothing of the server class sits directly under desk, desk itself is the
                // result: either the matched server window or the unchanged chain window.
                if (hWnd == IntPtr.Zero)
                {
                    hWnd = desk;
                }
            }
            NLogger.Default.Trace(string.Format(StringTable.zYTdN8Vcov(10560), hWnd));
            // Last resort: for each desktop window, find a container (entry 10678) as a direct
            // child, or otherwise anywhere among its descendants. Then follow container, child
            // 10712, child 8712, and stop at the first hit.
            if (hWnd == IntPtr.Zero)
            {
                var IElist = GetWindowHandle.GetAllDesktopWindows();
                foreach (GetWindowHandle.WindowInfo iterator in IElist)
                {
                    NLogger.Default.Trace(string.Format(StringTable.zYTdN8Vcov(10604), iterator.hWnd, iterator.szWindowName, iterator.szClassName));

                    IntPtr tt = new IntPtr();
                    tt = WinOS.NativeMethods.FindWindowEx(
                    iterator.hWnd,
                    IntPtr.Zero,
                       StringTable.zYTdN8Vcov(10678),
                       null);
                    // tt is non-zero after the enumeration only if MatchContainerClass wrote a
                    // match into it.
                    if (tt == IntPtr.Zero)
                    {
                        IeDocumentFinder.WindowEnumProc iter = new IeDocumentFinder.WindowEnumProc(IeDocumentFinder.MatchContainerClass);
                        IeDocumentFinder.EnumChildWindows(iterator.hWnd, iter, ref tt);
                    }
                    if (tt != IntPtr.Zero)
                    {
                        // If the inner lookup returns zero, the outer lookup searches top-level
                        // windows for the server class.
                        hWnd = WinOS.NativeMethods.FindWindowEx(
                        WinOS.NativeMethods.FindWindowEx(tt,
                       IntPtr.Zero,
                           StringTable.zYTdN8Vcov(10712),
                           null),
                    IntPtr.Zero,
                      StringTable.zYTdN8Vcov(8712),
                      null);
                        if (hWnd != IntPtr.Zero)
                        {
                            break;
                        }
                    }
                }
            }
            NLogger.Default.Trace(string.Format(StringTable.zYTdN8Vcov(10756), hWnd));
            return hWnd;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<IntPtr> GetIeServerWindows()
        {

            // Collects, in order, the shell window's server-class child, the
            // FindEmbeddedIeServerWindow result and every GetChildServerWindows handle, skipping
            // zeros. This order is the order in which FindDocument tries documents.
            List<IntPtr> li = new List<IntPtr>();
            IntPtr hWnd = IntPtr.Zero;
            hWnd = WinOS.NativeMethods.FindWindowEx(GetShellWindowHandle(),
                   IntPtr.Zero,
                  StringTable.zYTdN8Vcov(8712),
                   null);
            if (hWnd != IntPtr.Zero)
            {
                li.Add(hWnd);
            }

            IntPtr pc = IeDocumentFinder.FindEmbeddedIeServerWindow();
            if (pc != IntPtr.Zero)
            {
                li.Add(pc);
            }
            List<IntPtr> hwndLis = IeDocumentFinder.GetChildServerWindows();
            if (hwndLis.Count > 0)
            {
                li.AddRange(hwndLis);
            }
            return li;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Dictionary<IntPtr, IHTMLDocument2> GetDocumentsByWindowHandle()
        {
            // Maps each handle to the document it yields. Handles whose lookup fails are left out,
            // so the map can be empty.
            Dictionary<IntPtr, IHTMLDocument2> res = new Dictionary<IntPtr, IHTMLDocument2>();
            var li = GetIeServerWindows();
            foreach (var item in li)
            {
                IHTMLDocument2 tmpDoc = GetDocumentFromParent(item);
                if (tmpDoc != null)
                {
                    res.Add(item, tmpDoc);
                }
            }
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<IHTMLDocument2> GetAllDocuments()
        {
            // Follows the same walk as GetDocumentsByWindowHandle but keeps only the documents, in
            // handle order.
            var li = GetIeServerWindows();
            List<IHTMLDocument2> lisco = new List<IHTMLDocument2>();
            foreach (var item in li)
            {
                IHTMLDocument2 tmpDoc = GetDocumentFromParent(item);
                if (tmpDoc != null)
                {
                    lisco.Add(tmpDoc);
                }
            }

            return lisco;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IHTMLDocument2 GetActiveDocument()
        {
            // A zero handle is still passed on; GetDocumentFromParent then enumerates top-level
            // windows and returns null if none has the server class.
            return GetDocumentFromParent(IeDocumentFinder.FindIeServerWindow());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IntPtr FindEmbeddedIeServerWindow()
        {
            // Follows the chain entry 10520, then 10538, then 3966, and replaces the result with
            // its first server-class descendant if one exists. Otherwise the chain window, or
            // zero, is returned unchanged, so the handle need not be of the server class.
            IntPtr pc = WinOS.NativeMethods.FindWindowEx(
                WinOS.NativeMethods.FindWindowEx(
                        WinOS.NativeMethods.FindWindow(StringTable.zYTdN8Vcov(10520), null),
                        IntPtr.Zero,
                        StringTable.zYTdN8Vcov(10538),
                        null
                        ),
                    IntPtr.Zero,
                    StringTable.zYTdN8Vcov(3966),
                    null);
            IeDocumentFinder.WindowEnumProc callback = new IeDocumentFinder.WindowEnumProc(IeDocumentFinder.MatchServerClass);
            IeDocumentFinder.EnumChildWindows(pc, callback, ref pc);
            return pc;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<IntPtr> GetChildServerWindows()
        {
            List<IntPtr> li = new List<IntPtr>();
            try
            {
                // Adds one handle for each desktop window that has a container, a child of class
                // 10712 under it and a server-class child under that. Any exception discards the
                // partial list and returns null.
                var wlis = GetWindowHandle.GetAllDesktopWindows();
                foreach (GetWindowHandle.WindowInfo iterator in wlis)
                {
                    NLogger.Default.Trace(string.Format(StringTable.zYTdN8Vcov(10604), iterator.hWnd, iterator.szWindowName, iterator.szClassName));

                    IntPtr tt = new IntPtr();
                    tt = WinOS.NativeMethods.FindWindowEx(
                    iterator.hWnd,
                    IntPtr.Zero,
                       StringTable.zYTdN8Vcov(10678),
                       null);
                    if (tt == IntPtr.Zero)
                    {
                        IeDocumentFinder.WindowEnumProc iter = new IeDocumentFinder.WindowEnumProc(IeDocumentFinder.MatchContainerClass);
                        IeDocumentFinder.EnumChildWindows(iterator.hWnd, iter, ref tt);
                    }
                    if (tt != IntPtr.Zero)
                    {
                        IntPtr hWnd = WinOS.NativeMethods.FindWindowEx(
                        WinOS.NativeMethods.FindWindowEx(tt,
                       IntPtr.Zero,
                           StringTable.zYTdN8Vcov(10712),
                           null),
                    IntPtr.Zero,
                      StringTable.zYTdN8Vcov(8712),
                      null);
                        if (hWnd != IntPtr.Zero)
                        {
                            li.Add(hWnd);
                            continue;
                        }
                    }
                }
                return li;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// 获取Desktop IE实例
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IntPtr GetShellWindowHandle()
        {
            try
            {
                // A zero parent and zero start handle return the first top-level window of class
                // entry 10812, or zero if none exists.
                IntPtr pc = WinOS.NativeMethods.FindWindowEx
                (IntPtr.Zero,
                IntPtr.Zero,
                StringTable.zYTdN8Vcov(10812),
                null);

                return pc;
            }
            catch (Exception) { return IntPtr.Zero; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IHTMLDocument2 FindDocumentByProcessTitle(string title)
        {
            // Takes the first process whose main window title contains title (ordinal,
            // case-sensitive) and returns that window's result. If that window yields no document,
            // the search ends with null and later processes are not tried. An empty title matches
            // the first process that has a main window.
            foreach (Process process in Process.GetProcesses())
            {
                if (process.MainWindowTitle.Contains(title) && process.MainWindowHandle != IntPtr.Zero)
                {
                    return GetDocumentFromParent(process.MainWindowHandle);
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IHTMLDocument2 GetDocumentFromWindow(IHTMLWindow2 htmlWindow)
        {
            try
            {
                // The window is asked through QueryService, with IHTMLWindow2's GUID as both
                // service and interface ID, for a window object, whose document is returned. A
                // null argument, a non-provider, a null reply or a COM error all end in an
                // exception, which is caught and turned into null.
                var serviceProvider = htmlWindow as CYVARO.RPA.Plugin.IE.Core.IServiceProvider;
                Guid serviceGuid = typeof(IHTMLWindow2).GUID;
                object w2Object = null;

                serviceProvider.QueryService(
                    ref serviceGuid,
                    ref serviceGuid,
                    out w2Object);

                return (w2Object as IHTMLWindow2).document;
            }
            catch (Exception) { return null; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IHTMLDocument2 GetDocumentAtPoint(Point point)
        {
            // The point is in screen coordinates, and it must lie over the window that answers the
            // registered message itself.
            return GetDocumentFromServerWindow(WindowFromPoint(point));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static IHTMLDocument2 FindDocumentByProcessUrl(string url)
        {
            foreach (Process process in Process.GetProcesses())
            {
                // Unlike the title search, this keeps scanning: each process's main window is
                // queried in turn, and the first document whose url contains url (ordinal,
                // case-sensitive) is returned.
                IHTMLDocument2 doc = GetDocumentFromParent(process.MainWindowHandle);
                if (doc != null && doc.url.Contains(url))
                {
                    return doc;
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IHTMLDocument2 GetDocumentFromParent(IntPtr hWnd)
        {
            // EnumChildWindows overwrites hWnd with the first server-class descendant. When none
            // matches, hWnd keeps the original handle and the message goes to that window itself,
            // so a handle that is already a server window still works.
            IHTMLDocument2 document = null;
            int msg = 0;
            IeDocumentFinder.WindowEnumProc callback = new IeDocumentFinder.WindowEnumProc(IeDocumentFinder.MatchServerClass);
            IeDocumentFinder.EnumChildWindows(hWnd, callback, ref hWnd);
            if (!hWnd.Equals(IntPtr.Zero))
            {
                // RegisterWindowMessage returns the same ID for the same string in every process,
                // which lets the target window recognise the request; 0 means registration failed.
                msg = IeDocumentFinder.RegisterWindowMessage(StringTable.zYTdN8Vcov(4032));
                if (msg != 0)
                {
                    int result;
                    // Flag 2 is SMTO_ABORTIFHUNG and the timeout is 1000 ms, so a hung window
                    // cannot hold the caller for more than about a second. The call's own return
                    // value is ignored, and only result is checked.
                    IeDocumentFinder.SendMessageTimeout(hWnd, msg, 0, 0, 2, 1000, out result);
                    if (result != 0)
                    {
                        // ObjectFromLresult turns the non-zero LRESULT into the interface named by
                        // htmlDocumentGuid. Its HRESULT is ignored; only a non-null document
                        // counts as success.
                        IeDocumentFinder.ObjectFromLresult(result, ref htmlDocumentGuid, 0, ref document);
                        if (document != null)
                        {
                            return document;
                        }
                    }
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IHTMLDocument2 GetDocumentFromServerWindow(IntPtr ptr)
        {
            // Uses the same message exchange as GetDocumentFromParent without the descendant
            // search; a zero handle returns null at once.
            IHTMLDocument2 document = null;
            int msg = 0;
            if (!ptr.Equals(IntPtr.Zero))
            {
                msg = IeDocumentFinder.RegisterWindowMessage(StringTable.zYTdN8Vcov(4032));
                if (msg != 0)
                {
                    int result;
                    IeDocumentFinder.SendMessageTimeout(ptr, msg, 0, 0, 2, 1000, out result);
                    if (result != 0)
                    {
                        IeDocumentFinder.ObjectFromLresult(result, ref htmlDocumentGuid, 0, ref document);
                        if (document != null)
                        {
                            return document;
                        }
                    }
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int MatchContainerClass(IntPtr hWnd, ref IntPtr lParam)
        {
            // EnumChildWindows callback that returns 1 to continue and 0 to stop at the first
            // window whose class name equals entry 10678. The comparison is case-sensitive, and
            // the match is stored through lParam.
            int res = 1;
            StringBuilder stringBuilder = new StringBuilder(128);
            IeDocumentFinder.GetClassName(hWnd, stringBuilder, stringBuilder.Capacity);
            if (string.Compare(stringBuilder.ToString(), StringTable.zYTdN8Vcov(10678)) == 0)
            {
                lParam = hWnd;
                res = 0;
            }
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int MatchServerClass(IntPtr hWnd, ref IntPtr lParam)
        {
            // Same contract as MatchContainerClass, but it matches the server class from entry
            // 8712, the class every document lookup sends its message to.
            int res = 1;
            StringBuilder stringBuilder = new StringBuilder(128);
            IeDocumentFinder.GetClassName(hWnd, stringBuilder, stringBuilder.Capacity);
            // 查找IE DOC
            if (string.Compare(stringBuilder.ToString(), StringTable.zYTdN8Vcov(8712)) == 0)
            {
                lParam = hWnd;
                res = 0;
            }
            return res;
        }

        /// <summary>
        /// The ref parameter pairs with the ref lParam of the EnumChildWindows import, so each
        /// callback writes into the variable its caller supplied.
        /// </summary>
        private delegate int WindowEnumProc(IntPtr hWnd, ref IntPtr lParam);
    }
}
