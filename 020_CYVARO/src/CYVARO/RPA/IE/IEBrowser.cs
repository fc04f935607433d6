/*
 * Wraps one Internet Explorer page for UI automation. It finds or launches the browser, keeps its
 * COM browser and document objects, and maps points and element rectangles between screen and page
 * coordinates. An instance comes from one of two places. GetBrowser matches a shell window by URL
 * or opens a new one, then locates the content pane through UI Automation. The public constructor
 * instead pulls the document out of the window under the mouse cursor, using a registered window
 * message and ObjectFromLresult. Both paths try to set ElementX/ElementY as the screen origin that
 * GetElementRec adds to client rectangles. ElementFromPoint with a frame walks into nested frames
 * and replaces Document and Document2 with the innermost frame's document, so later calls such as
 * PageSource read that frame.
 */
using ElementTracking;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Tools;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.Core;
using MSHTML;
using Newtonsoft.Json.Linq;
using SHDocVw;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CYVARO.RPA.IE
{
    public class IEBrowser
    {
        /// <summary>
        /// COM IServiceProvider, used to get from an MSHTML window to its hosting browser and to a
        /// frame's own window; inside this class an unqualified IServiceProvider means this nested
        /// interface, not System.IServiceProvider.
        /// </summary>
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IServiceProvider
        {
            void QueryService([In] ref Guid guidService, [In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object ppvObject);
        }

        [Guid("00000114-0000-0000-C000-000000000046")]
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleWindow
        {
            void GetWindow([Out] out IntPtr phwnd);
            void ContextSensitiveHelp([In] bool fEnterMode);
        }

        /// <summary>
        /// AttachToDocumentUnderCursor passes the literal 2, the same value, so SendMessageTimeout
        /// returns at once for a hung target window instead of waiting out the timeout.
        /// </summary>
        public const int SMTO_ABORTIFHUNG = 2;

        /// <summary>
        /// Sent through SendMessageText to read the browser frame's caption, which becomes the
        /// title when the document title is empty.
        /// </summary>
        public const int WM_GETTEXT = 0xD;

        public bool _bFindElement;

        public const int SW_SHOWMAXIMIZED = 3;

        /// <summary>
        /// These identifiers are filled in by both constructors; several are passed by ref to
        /// QueryService and ObjectFromLresult, which needs writable variables rather than
        /// constants.
        /// </summary>
        public Guid IID_IWebBrowser2;

        public Guid IID_IServiceProvider;

        public Guid IID_IHTMLDocument2;

        public Guid IID_IHTMLWindow2;

        public Guid IID_IOleWindow;

        public Guid SID_SWebBrowserApp;

        public Guid SID_SShellBrowser;

        private string _title;

        /// <summary>
        /// Null when only a document could be reached, for example when the hosting browser could
        /// not be queried from the page window.
        /// </summary>
        private SHDocVw.WebBrowser _wBrowser;

        private HTMLDocument _document;

        /// <summary>
        /// Set to the same document as _document when attaching; ElementFromPoint later swaps
        /// _document for frame documents but leaves this one alone, so it keeps the top-level page.
        /// </summary>
        private HTMLDocument _documentOrg;

        private IWebBrowser2 _wBrowser2;

        private IHTMLDocument2 _document2;

        /// <summary>
        /// UI Automation pane that hosts the page content; its bounding rectangle supplies
        /// ElementX/ElementY in the GetBrowser path.
        /// </summary>
        private AutomationElement _panel;

        /// <summary>
        /// Screen X of the page's client origin, added by GetElementRec to client-relative left
        /// edges; 0 when neither the pane nor a window rectangle was found.
        /// </summary>
        private int _elementX;

        private int _elementY;

        /// <summary>
        /// Running total, in device pixels, of the left offsets of every frame descended into; each
        /// descent adds to it and only the DPI branch of AttachToDocumentUnderCursor resets it.
        /// </summary>
        private int _frameOffsetX;

        private int _frameOffsetY;

        /// <summary>
        /// Ratio of device to logical DPI used to turn frame offsets from CSS pixels into device
        /// pixels; stays 1.0 unless the screen DPI could be read.
        /// </summary>
        public double DpiScaleY;

        public double DpiScaleX;

        public WebBrowserRect _webBrowserRect;

        /// <summary>
        /// ANSI SendMessage with a StringBuilder buffer, so the buffer capacity passed by callers
        /// (255) must be at least the wParam length given.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        private static extern int SendMessageText([In] IntPtr hWnd, [In] int msg, [In] int wParam, [In][Out] StringBuilder lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Auto)]
        private static extern int GetWindowText([In] IntPtr hWnd, [In][Out] StringBuilder text, [In] int maxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern int GetBrowserWindowRect([In] IntPtr hWnd, [Out] out WebBrowserRect rect);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        private static extern int GetClassName([In] IntPtr hWnd, [In][Out] StringBuilder className, [In] int maxCount);

        [DllImport("user32.dll", EntryPoint = "GetParent", CharSet = CharSet.Auto)]
        private static extern IntPtr GetParent([In] IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible", CharSet = CharSet.Auto)]
        private static extern bool IsWindowVisible([In] int hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLength", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength([In] int hWnd);

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow([In][MarshalAs(UnmanagedType.LPTStr)] string className, [In][MarshalAs(UnmanagedType.LPTStr)] string windowName);

        [DllImport("user32.dll", EntryPoint = "ShowWindow", CharSet = CharSet.Auto)]
        private static extern bool ShowWindow([In] IntPtr hWnd, [In] uint cmdShow);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics", CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics([In] int index);

        [DllImport("user32.dll", EntryPoint = "SetCursorPos", CharSet = CharSet.Auto)]
        private static extern bool SetCursorPos([In] int x, [In] int y);

        [DllImport("user32.dll", EntryPoint = "GetCursorPos", SetLastError = true)]
        public static extern bool GetCursorPos([Out] out POINT lpPoint);

        [DllImport("user32.dll", EntryPoint = "WindowFromPoint", CharSet = CharSet.Auto)]
        private static extern IntPtr WindowFromPoint([In] int x, [In] int y);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto)]
        private static extern int GetWindowThreadProcessId([In] IntPtr hWnd, [Out] out int processId);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", CharSet = CharSet.Auto)]
        private static extern int GetCurrentThreadId();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", CharSet = CharSet.Auto)]
        private static extern bool SetForegroundWindow([In] IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos", CharSet = CharSet.Auto)]
        private static extern bool SetWindowPos([In] IntPtr hWnd, [In] IntPtr hWndInsertAfter, [In] int x, [In] int y, [In] int cx, [In] int cy, [In] uint flags);

        [DllImport("user32.dll", EntryPoint = "AttachThreadInput", CharSet = CharSet.Auto)]
        private static extern bool AttachThreadInput([In] int idAttach, [In] int idAttachTo, [In] int attach);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto)]
        public static extern int LoadLibrary([In][MarshalAs(UnmanagedType.LPTStr)] string lpLibFileName);

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage([In][MarshalAs(UnmanagedType.LPTStr)] string message);

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", CharSet = CharSet.Auto)]
        public static extern int SendMessageTimeout([In] IntPtr hWnd, [In] int uMsg, [In] IntPtr wParam, [In] IntPtr lParam, [In] int fuFlags, [In] int uTimeout, [Out] out UIntPtr lpdwResult);

        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult", CharSet = CharSet.Auto, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object ObjectFromLresult([In] UIntPtr lResult, [In][MarshalAs(UnmanagedType.LPStruct)] Guid refiid, [In] IntPtr wParam);

        /// <summary>
        /// AttachToDocumentUnderCursor uses this overload, which marshals the returned interface
        /// directly as IHTMLDocument2.
        /// </summary>
        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int ObjectFromLresult([In] int lResult, [In] ref Guid riid, [In] int wParam, [Out] out IHTMLDocument2 ppvObject);

        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int ObjectFromLresult([In] int lResult, [In] ref Guid riid, [In] int wParam, [Out] out IEBrowser.IServiceProvider ppvObject);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx([In] IntPtr hwndParent, [In] IntPtr hwndChildAfter, [In][MarshalAs(UnmanagedType.LPTStr)] string lpszClass, [In][MarshalAs(UnmanagedType.LPTStr)] string lpszWindow);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern int SendMessage([In] IntPtr hWnd, [In] int uMsg, [In] int wParam, [In] int lParam);

        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult", CharSet = CharSet.Auto)]
        public static extern int ObjectFromLresult([In] int lResult, [In] ref Guid riid, [In] int wParam, [In][Out][MarshalAs(UnmanagedType.Interface)] ref object ppvObject);

        /// <summary>
        /// Same user32 entry as GetBrowserWindowRect, declared again to fill an HTMLRectEX; this
        /// form gives the window origin under the cursor.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern int GetWindowRect([In] IntPtr hwnd, [Out] out HTMLRectEX lpRect);

        public string Title
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _title;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _title = value;
            }
        }

        public SHDocVw.WebBrowser wBrowser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _wBrowser;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _wBrowser = value;
            }
        }

        public HTMLDocument Document
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _document;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _document = value;
            }
        }

        public HTMLDocument DocumentORG
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _documentOrg;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _documentOrg = value;
            }
        }

        public IWebBrowser2 wBrowser2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _wBrowser2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _wBrowser2 = value;
            }
        }

        public IHTMLDocument2 Document2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _document2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _document2 = value;
            }
        }

        public AutomationElement Panel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _panel;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _panel = value;
            }
        }

        public int ElementX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _elementX;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _elementX = value;
            }
        }

        public int ElementY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _elementY;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _elementY = value;
            }
        }

        public int FrameOffsetX
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _frameOffsetX;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _frameOffsetX = value;
            }
        }

        public int FrameOffsetY
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _frameOffsetY;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _frameOffsetY = value;
            }
        }

        public string PageSource
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reads the current Document, which after a frame descent in ElementFromPoint is
                // the innermost frame's document, not the top page.
                IHTMLElementCollection e = Document.getElementsByTagName(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(21280));
                if (e != null && e.length > 0)
                {
                    // The first element with that tag is taken; its outerHTML includes the element
                    // itself, and an empty string comes back when none exists.
                    return ((IHTMLElement)e.item(null, 0)).outerHTML;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Runs in every shell window whose document is an HTMLDocument, not only this instance's
        /// page; appending a script element with text to the body is what makes the page execute
        /// the code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Executejs(string scriptCode)
        {
            foreach (InternetExplorer m in (IShellWindows)new ShellWindowsClass())
            {
                if (m.Document is HTMLDocument)
                {
                    HTMLDocument v = m.Document as HTMLDocument;
                    // Creates an element from a looked-up tag name and casts it to
                    // HTMLScriptElement, so the cast fails if the created element is of another
                    // kind.
                    HTMLScriptElement o = (HTMLScriptElement)v.createElement(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(20872));
                    o.text = scriptCode;
                    (v.body as IHTMLDOMNode).appendChild((IHTMLDOMNode)o);
                }
            }
        }

        /// <summary>
        /// Finds an open browser window whose URL matches url, or navigates a new one there when
        /// none matches. It then loads its document, sets the title and locates the content pane.
        /// The result is null when nothing matched and url is null or empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEBrowser GetBrowser(string url = null)
        {
            IEBrowser iEBrowser = new IEBrowser();
            foreach (InternetExplorer item in (IShellWindows)new ShellWindowsClass())
            {
                // Shell windows include file explorer windows as well, so only windows whose host
                // process file name equals the looked-up name are compared.
                if (Path.GetFileNameWithoutExtension(item.FullName).ToLower() == wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(21638))
                {
                    try
                    {
                        // Both URLs are normalised the same way before comparing: each slash or
                        // backslash becomes a space and one looked-up substring is dropped, so
                        // "a/b" and "a\b" both become "a b". When url is null, Replace throws, the
                        // catch logs it for each window and nothing matches.
                        string text = url.Replace('\\', ' ').Replace('/', ' ').Replace(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(8126), "");
                        string text2 = item.LocationURL.Replace('\\', ' ').Replace('/', ' ').Replace(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(8126), "");
                        if (text == text2)
                        {
                            iEBrowser.wBrowser = item as SHDocVw.WebBrowser;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        NLogger.Default.Error(e);
                    }
                }
            }
            // Only reached when no window matched; a new browser is created, navigated, made
            // visible and then polled until its document can be read.
            if (iEBrowser.wBrowser == null && !string.IsNullOrEmpty(url))
            {
                object empty = null;
                InternetExplorer internetExplorer = new InternetExplorerClass();
                object url2 = url;
                object headers = Type.Missing;
                ((IWebBrowser2)internetExplorer).Navigate2(ref url2, ref empty, ref empty, ref empty, ref headers);
                ((IWebBrowser2)internetExplorer).Visible = true;
                // One stopwatch spans all retries, so the whole wait, including failed document
                // reads, is capped at about five seconds.
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                while (iEBrowser.wBrowser == null)
                {
                    try
                    {
                        HTMLDocument hTMLDocument = ((IWebBrowser2)internetExplorer).Document as HTMLDocument;
                        TimeSpan timeSpan = TimeSpan.FromSeconds(5.0);
                        // Sleeps in 100 ms steps until the document reports one of two looked-up
                        // ready states or five seconds pass.
                        while (stopwatch.Elapsed < timeSpan && hTMLDocument.readyState != wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(21658) && hTMLDocument.readyState != wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(21678))
                        {
                            Thread.Sleep(100);
                        }
                        // Assigned as soon as the wait loop ends, so after the timeout the browser
                        // is used even if its page never reached either ready state.
                        iEBrowser.wBrowser = internetExplorer as SHDocVw.WebBrowser;
                    }
                    catch (Exception)
                    {
                        // The document may not exist yet right after Navigate2; it is retried
                        // within the same 5 seconds, then the error is thrown as before.
                        if (stopwatch.Elapsed >= TimeSpan.FromSeconds(5.0))
                        {
                            throw;
                        }
                        Thread.Sleep(100);
                    }
                }
            }
            if (iEBrowser.wBrowser == null)
            {
                return null;
            }
            // The document is read again from the chosen browser because the matching path only
            // stored the browser.
            iEBrowser.Document = ((IWebBrowser2)iEBrowser.wBrowser).Document as HTMLDocument;
            StringBuilder param = new StringBuilder(255);
            // Reads up to 255 characters of the browser frame's caption, then passes the buffer
            // through RegMatchTextChange before it may be used as the title.
            IEBrowser.SendMessageText((IntPtr)((IWebBrowser2)iEBrowser.wBrowser).HWND, IEBrowser.WM_GETTEXT, 255, param);
            RegMatchTextChange.DoChangeBuildStringTitleIE(ref param);
            string title = iEBrowser.Document.title;
            // The page's own title wins; the processed caption is used only when that title is
            // empty.
            if (title != "")
            {
                iEBrowser.Title = title;
            }
            else
            {
                iEBrowser.Title = param.ToString();
            }
            // Called last because it needs the browser HWND, and it sets ElementX/ElementY for
            // later rectangle mapping.
            iEBrowser.FindContentPanel();
            return iEBrowser;
        }

        /// <summary>
        /// Searches all UI Automation descendants of the browser window for the first pane with a
        /// looked-up class name and records its screen position. When no pane matches,
        /// ElementX/ElementY keep their previous values (0 on a new instance).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindContentPanel()
        {
            AutomationElement automationElement = Windows.UIANode.UIAAutomation.FromHandle(new IntPtr(wBrowser.HWND));
            Panel = automationElement.FindFirst(TreeScope.Descendants, (ConditionBase)new AndCondition(new ConditionBase[2]
            {
                (ConditionBase)new PropertyCondition(Windows.UIANode.UIAAutomation.PropertyLibrary.Element.ControlType, ControlType.Pane),
                (ConditionBase)new PropertyCondition(Windows.UIANode.UIAAutomation.PropertyLibrary.Element.ClassName, wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(21704))
            }));
            if (Panel != null)
            {
                // Bounding rectangle coordinates are screen coordinates, so GetElementRec can add
                // them to client-relative values to get screen positions.
                ElementX = Convert.ToInt32(Panel.BoundingRectangle.X);
                ElementY = Convert.ToInt32(Panel.BoundingRectangle.Y);
            }
        }

        /// <summary>
        /// Hit-tests in the current Document, so after a frame descent x and y must be relative to
        /// that frame's viewport.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHTMLElement ElementFromPoint(int x, int y)
        {
            if (Document != null)
            {
                return Document.elementFromPoint(x, y);
            }
            return null;
        }

        /// <summary>
        /// Hit-tests x, y (relative to the given frame's content) and keeps descending while the
        /// hit element is itself a frame. Each frame element passed through is added to framesJson.
        /// Document, Document2 and FrameOffsetX/Y end up describing the innermost frame. Null comes
        /// back when frame is not a frame element, a window cannot be reached or a hit-test finds
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHTMLElement ElementFromPoint(IHTMLElement frame, int x, int y, bool bForceCapture, ref List<JObject> framesJson, ref int nLeft, ref int nTop, ref int nWidth, ref int nHeight)
        {
            IHTMLFrameBase2 iHTMLFrameBase = frame as IHTMLFrameBase2;
            if (iHTMLFrameBase != null)
            {
                IHTMLWindow2 contentWindow = iHTMLFrameBase.contentWindow;
                Guid iID_IHTMLWindow = typeof(IHTMLWindow2).GUID;
                // The frame window is reached by asking its contentWindow, through QueryService,
                // for an IHTMLWindow2, with the same GUID passed as both service and interface.
                IServiceProvider obj = contentWindow as IServiceProvider;
                object ppvObject = null;
                Guid guidService = iID_IHTMLWindow;
                obj.QueryService(ref guidService, ref guidService, out ppvObject);
                IHTMLWindow2 iHTMLWindow = ppvObject as IHTMLWindow2;
                if (iHTMLWindow != null)
                {
                    // From here on the instance points at the frame's document; DocumentORG still
                    // holds the top-level one.
                    Document = iHTMLWindow.document as HTMLDocument;
                    Document2 = iHTMLWindow.document;
                    IHTMLElement iHTMLElement = Document.elementFromPoint(x, y);
                    if (iHTMLElement == null)
                    {
                        NLogger.Default.InfoFormat(string.Format(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(2388), wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(20996)));
                        return null;
                    }
                    // The element is treated as a frame when its lower-cased tag equals either of
                    // two looked-up names; any other element ends the descent at once.
                    bool flag = iHTMLElement.tagName.ToLower() == wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(19738) || iHTMLElement.tagName.ToLower() == wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(19752);
                    while (flag)
                    {
                        // Records details of the frame element in the document that contains it,
                        // before Document2 is switched to the frame's own document.
                        ElementProbe probe = new ElementProbe(Document2, iHTMLElement);
                        framesJson.Add(probe.CollectInfo());
                        IHTMLFrameBase2 iHTMLFrameBase2 = iHTMLElement as IHTMLFrameBase2;
                        if (iHTMLFrameBase2 != null)
                        {
                            IServiceProvider obj2 = iHTMLFrameBase2.contentWindow as IServiceProvider;
                            ppvObject = null;
                            obj2.QueryService(ref guidService, ref guidService, out ppvObject);
                            iHTMLWindow = ppvObject as IHTMLWindow2;
                            if (iHTMLWindow != null)
                            {
                                Document = iHTMLWindow.document as HTMLDocument;
                                Document2 = iHTMLWindow.document;
                                // The frame's client rectangle maps the point into the frame. With
                                // x = 500 and a frame left of 100, the inner x is 400. With
                                // DpiScaleX = 1.5, FrameOffsetX grows by 150 device pixels.
                                IHTMLRect boundingClientRect = (iHTMLElement as IHTMLElement2).getBoundingClientRect();
                                x -= boundingClientRect.left;
                                y -= boundingClientRect.top;
                                FrameOffsetX += (Convert.ToDouble(boundingClientRect.left) * DpiScaleX).ToInt();
                                FrameOffsetY += (Convert.ToDouble(boundingClientRect.top) * DpiScaleY).ToInt();
                                iHTMLElement = Document.elementFromPoint(x, y);
                                if (iHTMLElement == null)
                                {
                                    NLogger.Default.InfoFormat(string.Format(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(2388), wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(20996)));
                                    return null;
                                }
                                if (iHTMLElement != null)
                                {
                                    flag = (iHTMLElement.tagName.ToLower() == wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(19738) || iHTMLElement.tagName.ToLower() == wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(19752));
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    // Either the first hit was not a frame, or the loop stopped on a non-frame
                    // element inside the innermost frame.
                    return iHTMLElement;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Turns the element's client rectangle into screen coordinates by adding
        /// ElementX/ElementY. With left 10, top 20, right 110, bottom 70 and origin 300, 200, the
        /// result is (310, 220, 100, 50). Rectangle.Empty comes back when the element lacks
        /// IHTMLElement2 or reading the edges throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rectangle GetElementRec(IHTMLElement element)
        {
            Rectangle result = Rectangle.Empty;
            IHTMLElement2 iHTMLElement = element as IHTMLElement2;
            if (iHTMLElement == null)
            {
                return result;
            }
            IHTMLRect boundingClientRect = iHTMLElement.getBoundingClientRect();
            try
            {
                int left = boundingClientRect.left;
                int top = boundingClientRect.top;
                int right = boundingClientRect.right;
                int bottom = boundingClientRect.bottom;
                result = new Rectangle(left + ElementX, top + ElementY, right - left, bottom - top);
            }
            catch (Exception e)
            {
                NLogger.Default.Error(e);
            }
            return result;
        }

        /// <summary>
        /// Makes the browser window visible and brings it to the foreground; needs wBrowser, so it
        /// applies to instances that found their hosting browser.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            NativeMethods.ShowWindow(new IntPtr(wBrowser.HWND), 1);
            NativeMethods.SetForegroundWindow(new IntPtr(wBrowser.HWND));
        }

        /// <summary>
        /// Used only by GetBrowser, which fills the browser fields itself; DPI scales start at 1.0
        /// so frame offsets are unscaled until a screen DPI is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEBrowser()
        {
            IID_IWebBrowser2 = typeof(IWebBrowser2).GUID;
            IID_IServiceProvider = typeof(IServiceProvider).GUID;
            IID_IHTMLDocument2 = typeof(IHTMLDocument2).GUID;
            IID_IHTMLWindow2 = typeof(IHTMLWindow2).GUID;
            IID_IOleWindow = typeof(IOleWindow).GUID;
            SID_SWebBrowserApp = typeof(IWebBrowserApp).GUID;
            // Built from a looked-up string, so a malformed value there makes the Guid constructor
            // throw and construction fail.
            SID_SShellBrowser = new Guid(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(19948));
            DpiScaleY = 1.0;
            DpiScaleX = 1.0;
        }

        /// <summary>
        /// Attaches to whatever page lies under the mouse cursor when the instance is built and
        /// derives its title from that page.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEBrowser(AutomationElement element)
        {
            IID_IWebBrowser2 = typeof(IWebBrowser2).GUID;
            IID_IServiceProvider = typeof(IServiceProvider).GUID;
            IID_IHTMLDocument2 = typeof(IHTMLDocument2).GUID;
            IID_IHTMLWindow2 = typeof(IHTMLWindow2).GUID;
            IID_IOleWindow = typeof(IOleWindow).GUID;
            SID_SWebBrowserApp = typeof(IWebBrowserApp).GUID;
            SID_SShellBrowser = new Guid(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(19948));
            DpiScaleY = 1.0;
            DpiScaleX = 1.0;
            string e = "";
            // The URL written back by the attach step is not used afterwards here.
            AttachToDocumentUnderCursor(ref e);
            if (wBrowser != null)
            {
                StringBuilder param = new StringBuilder(255);
                IEBrowser.SendMessageText((IntPtr)wBrowser.HWND, IEBrowser.WM_GETTEXT, 255, param);
                RegMatchTextChange.DoChangeBuildStringTitleIE(ref param);
                // Title logic matches GetBrowser: the document title first, otherwise the
                // processed frame caption.
                string title = (wBrowser.Document as IHTMLDocument2).title;
                if (title != "")
                {
                    Title = title;
                }
                else
                {
                    Title = param.ToString();
                }
            }
            else
            {
                // Reached when a document was obtained but not its hosting browser; there is no
                // frame caption to read, so the document title itself goes through the same
                // processing.
                if (Document != null)
                {
                    StringBuilder param2 = new StringBuilder(Document.title);
                    RegMatchTextChange.DoChangeBuildStringTitleIE(ref param2);
                    Title = param2.ToString();
                }
            }
        }

        /// <summary>
        /// Clears every browser and document field, then tries to reach the document of the window
        /// under the cursor. It first asks the window for its document object through a registered
        /// message. From that document it climbs to the hosting browser and re-reads the document
        /// and screen DPI. Each later step may fail and leave the results of the earlier ones in
        /// place. url receives the document's URL when one is found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachToDocumentUnderCursor(ref string url)
        {
            // Reset first so a failed attach leaves no browser or document from an earlier call
            // behind.
            Document = null;
            Document2 = null;
            DocumentORG = null;
            wBrowser = null;
            wBrowser2 = null;
            GetCursorPos(out var m);
            IntPtr intPtr = WindowFromPoint(m.X, m.Y);
            // The rectangle of the exact window under the cursor gives the screen origin used by
            // GetElementRec for this path.
            GetWindowRect(intPtr, out var y);
            ElementX = y.Left;
            ElementY = y.Top;
            // Registers a named message and sends it with a 500 ms timeout; the window answers
            // with a result value that ObjectFromLresult turns into the document interface, and 0
            // means no document was returned.
            int msg = RegisterWindowMessage(wpc2K5BlyDiQWt5disG.pxU5MIBfVylGG5pNjwM.twngEIxItv(1672));
            SendMessageTimeout(intPtr, msg, IntPtr.Zero, IntPtr.Zero, 2, 500, out var lpdwResult);
            if ((uint)lpdwResult.ToUInt32() != 0)
            {
                IHTMLDocument2 ppvObject;
                ObjectFromLresult((int)lpdwResult.ToUInt32(), ref IID_IHTMLDocument2, 0, out ppvObject);
                if (ppvObject != null)
                {
                    Document = ppvObject as HTMLDocument;
                    DocumentORG = Document;
                    Document2 = ppvObject;
                    url = ppvObject.url;
                    // The parent window serves as the service provider for both queries below.
                    IHTMLWindow2 x = ppvObject.parentWindow;
                    if (x != null)
                    {
                        IServiceProvider serviceProvider = x as IServiceProvider;
                        if (serviceProvider != null)
                        {
                            wBrowser2 = null;
                            wBrowser = null;
                            try
                            {
                                // Asks the page window for its hosting browser; the document is
                                // then reread from that browser.
                                serviceProvider.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out var ppvObject2);
                                wBrowser2 = (ppvObject2 as IWebBrowser2);
                                wBrowser = (wBrowser2 as SHDocVw.WebBrowser);
                                // If the browser cast yielded null, this read throws, and the
                                // catch clears both browser fields while keeping the document
                                // obtained from the message.
                                int hWND = wBrowser2.HWND;
                                Document = (wBrowser.Document as HTMLDocument);
                                DocumentORG = Document;
                                Document2 = (wBrowser.Document as IHTMLDocument2);
                            }
                            catch (Exception)
                            {
                                wBrowser = null;
                                wBrowser2 = null;
                            }
                            // Second query: the page window asks itself for IHTMLWindow2, and its
                            // document replaces the one held so far. Any failure here is
                            // swallowed, keeping the earlier document and the default DPI scales.
                            try
                            {
                                object ppvObject3 = null;
                                Guid guidService = IID_IHTMLWindow2;
                                serviceProvider.QueryService(ref guidService, ref guidService, out ppvObject3);
                                if (ppvObject3 is IHTMLWindow2 iHTMLWindow)
                                {
                                    ppvObject = iHTMLWindow.document;
                                    Document = (ppvObject as HTMLDocument);
                                    DocumentORG = Document;
                                    Document2 = ppvObject;
                                    if (iHTMLWindow.screen is IHTMLScreen2 iHTMLScreen)
                                    {
                                        long deviceXDPI = 0L;
                                        long deviceYDPI = 0L;
                                        long logicalXDPI = 0L;
                                        long logicalYDPI = 0L;
                                        deviceXDPI = iHTMLScreen.deviceXDPI;
                                        deviceYDPI = iHTMLScreen.deviceYDPI;
                                        logicalXDPI = iHTMLScreen.logicalXDPI;
                                        logicalYDPI = iHTMLScreen.logicalYDPI;
                                        // With deviceYDPI 144 and logicalYDPI 96 the scale is 1.5;
                                        // frame offsets are multiplied by it to get device pixels.
                                        DpiScaleY = (double)deviceYDPI / (double)logicalYDPI;
                                        DpiScaleX = (double)deviceXDPI / (double)logicalXDPI;
                                        // Frame offsets restart at zero only when DPI was read,
                                        // since a new attach begins at the top-level page.
                                        FrameOffsetX = 0;
                                        FrameOffsetY = 0;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }
    }
}
