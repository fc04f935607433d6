/*
 * Finds an Internet Explorer HTML document by probing points on the screen, injects
 * caller-supplied JavaScript into it as a function, calls that function and returns a JSON string
 * with Code and Data. DoExecJavaScript first probes from the screen centre with WM_HTML_GETOBJECT.
 * It then either asks SwitchIEWebbrowser to locate and raise the browser matching the title and
 * url, or enumerates top-level windows through EnumWindowsCallback. DoExecJavaScriptEX then probes
 * again on an STA thread, injects and invokes UUiFunction, and the calling thread polls the
 * scriptDone flag until that thread finishes. The statics sTitle, TargetHandle and sArrayWnd are
 * shared by every instance and are read and written by the static enumeration callback.
 */
using Gma.UserActivityMonitor;
using CYVARO.RPA.IE;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Win32;
using MSHTML;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CYVARO.RPA
{
    public class JavaScriptExecutor
    {
        /// <summary>
        /// Flag for SendMessageTimeout: the probe gives up instead of waiting out the timeout when
        /// the target window's thread is hung.
        /// </summary>
        public const int SMTO_ABORTIFHUNG = 0x0002;
        /// <summary>
        /// Title being searched for. DoExecJavaScript sets it, and the static EnumWindowsCallback
        /// reads it because it cannot reach instance state.
        /// </summary>
        public static string sTitle;
        /// <summary>
        /// Output of EnumWindowsCallback: the first matching window not already in sArrayWnd, or
        /// IntPtr.Zero when nothing matched.
        /// </summary>
        public static IntPtr TargetHandle;

        /// <summary>
        /// Signature for EnumWindows callbacks; returning false stops the enumeration early.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        //All win32 api call entry    
        [DllImport("user32.Dll", CharSet = CharSet.Auto)]
        static extern int EnumWindows(EnumWindowsProc x, int y);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetWindowText(IntPtr handle, StringBuilder caption, int length);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetClassName(IntPtr hwnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        static extern bool IsWindowVisible(Int32 hwnd);

        [DllImport("user32.dll")]
        static extern int GetWindowTextLength(int hwnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int smIndex);
        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int x, int y);

        [DllImport("User32.dll")]
        static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

        [DllImport("User32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(
             IntPtr hWnd,
             IntPtr hWndInsertAfter,
             int x,
             int y,
             int cx,
             int cy,
             uint uFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool AttachThreadInput(
            int idAttach, //thread to attach
            int idAttachTo, //thread to attach to
            int fAttach); //attach or detach

        #region JavaScriptFind

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto)]
        public static extern int LoadLibrary(string lpLibFileName);

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", CharSet = CharSet.Auto)]
        public static extern int SendMessageTimeout(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, out UIntPtr lpdwResult);

        /// <summary>
        /// ObjectFromLresult turns the LRESULT answered to WM_HTML_GETOBJECT into a COM interface.
        /// With PreserveSig false, a failing HRESULT is raised as an exception instead of being
        /// returned.
        /// </summary>
        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult", CharSet = CharSet.Auto, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object ObjectFromLresult(UIntPtr lResult, [MarshalAs(UnmanagedType.LPStruct)] Guid refiid, IntPtr wParam);

        [ComImportAttribute()]
        [GuidAttribute("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IServiceProvider
        {
            void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
        }

        /// <summary>
        /// Overload used by both probe loops: it returns the HRESULT and hands back the document
        /// through the out parameter, which stays null on failure.
        /// </summary>
        [DllImport("oleacc.dll", ExactSpelling = true, CharSet = CharSet.Ansi, PreserveSig = true, SetLastError = true)]
        public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, out IHTMLDocument2 ppvObject);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("USER32.DLL", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "GetTopWindow", CharSet = CharSet.Auto)]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        [DllImport("oleacc.dll", EntryPoint = "ObjectFromLresult", CharSet = CharSet.Auto)]
        public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, [In, Out, MarshalAs(UnmanagedType.Interface)] ref Object ppvObject);

        /// <summary>
        /// Handles already tried and rejected by the retry loop in DoExecJavaScript.
        /// EnumWindowsCallback skips them so each retry yields a different window. The list is
        /// cleared at the start of each retry sequence.
        /// </summary>
        public static List<IntPtr> sArrayWnd = new List<IntPtr>();
        internal byte[] ComInterfaceId = { 0x20, 0xc5, 0x6f, 0x62, 0x1E, 0xa4, 0xCF, 0x11, 0xa7, 0x31, 0x00, 0xA0, 0xC9, 0x08, 0x26, 0x37 };

        public const int S_OK = 0;
        public const int SW_HIDE = 0;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int SW_MAXIMIZE = 3;
        public const int SW_SHOWNOACTIVATE = 4;
        public const int SW_SHOW = 5;
        public const int SW_MINIMIZE = 6;
        public const int SW_SHOWMINNOACTIVE = 7;
        public const int SW_SHOWNA = 8;
        public const int SW_RESTORE = 9;
        public JavaScriptExecutor()
        {
            // Loads oleacc.dll, the library exporting ObjectFromLresult, when an executor is
            // constructed; the returned module handle is discarded.
            LoadLibrary("oleacc.dll");
        }

        private void SetInternetExplorerRegistry(bool e)
        {
            List<RegistryKey> m_lRegKeys = new List<RegistryKey>();
            try
            {
                string mRegPath = @"SOFTWARE\Microsoft\Internet Explorer";
                RegistryKey m_SoftwareKey;
                m_SoftwareKey = Registry.LocalMachine.OpenSubKey(mRegPath, true);
                m_lRegKeys.Add(m_SoftwareKey);
                RegistryKey m_ParentKey = m_SoftwareKey;
                m_SoftwareKey = m_SoftwareKey.OpenSubKey("Main\\FeatureControl\\FEATURE_BLOCK_LMZ_WINDOW", true);
                if (m_SoftwareKey == null)
                {
                    m_SoftwareKey = m_ParentKey.CreateSubKey("Main\\FeatureControl\\FEATURE_BLOCK_LMZ_WINDOW", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                if (m_SoftwareKey != null && m_SoftwareKey.Name.EndsWith(@"Main\FeatureControl\FEATURE_BLOCK_LMZ_WINDOW"))
                {
                    m_lRegKeys.Add(m_SoftwareKey);
                    m_SoftwareKey.SetValue("svchost.exe", e ? 0 : 2, RegistryValueKind.DWord);
                }
            }
            finally
            {
                for (int i = m_lRegKeys.Count - 1; i >= 0; i--)
                {
                    m_lRegKeys[i].Close();
                }
            }
        }

        /// <summary>
        /// Runs the script in whichever IE document is found first by probing the screen, doing the
        /// work on a dedicated STA thread and blocking until that thread sets scriptDone.
        /// result_out receives JSON with Code "0" and the script's return text on success, or Code
        /// "1" with a failure text.
        /// </summary>
        public void DoExecJavaScriptEX(string title, string url, string jscode, string input, out string result_out)
        {
            var ScriptCode = jscode;
            var ScriptArguments = input;
            // The worker thread signals completion through Owner.scriptDone on this instance.
            var Owner = this;
            string LastResult = string.Empty;
            result_out = string.Empty;
            // Correlation id, written at the start and end of the call so the trace lines of one
            // call can be paired.
            var g = Guid.NewGuid().ToString();
            NLogger.Default.Trace($"测试专用关联ID：{g}");
            // Reset before the thread starts; the wait loop below ends only when the thread sets
            // it to 1.
            scriptDone = 0;
            JObject ResultJson = new JObject();
            // Metrics 0 and 1 are the primary screen's width and height in pixels. Probing starts
            // at the centre, e.g. (960,540) on a 1920x1080 screen.
            int ScreenWidth = GetSystemMetrics(0);
            int ScreenHeight = GetSystemMetrics(1);
            int CenterX = ScreenWidth / 2;
            int CenterY = ScreenHeight / 2;

            // MSHTML objects are apartment-threaded COM, so the worker is set to STA before it
            // starts.
            Thread t = new Thread(new ThreadStart(delegate
             {
                 Guid iid_iHtmlDocument = typeof(IHTMLDocument2).GUID;
                 // sCount counts completed passes. sDirection values 1 to 4 walk up, left, right
                 // and down from the centre, and 5 marks all four arms as done.
                 int sCount = 0;
                 int sDirection = 1;
                 int x = CenterX;
                 int y = CenterY;
                 IHTMLDocument2 ieDocument = null;
                 HTMLDocument doc = null;
                 bool b = false;
                 while (true)
                 {
                     // With a threshold of 1, only one cross-shaped pass is made. After that the
                     // result is Code "1", Data "No HtmlDom!", and scriptDone is set so the
                     // waiting caller returns.
                     if (sCount >= 1)
                     {
                         LastResult = $"连续{sCount}次未找到对象，搜索失败！";
                         ResultJson["Code"] = "1";
                         ResultJson["Data"] = $"No HtmlDom!";
                         Owner.scriptDone = 1;
                         return;
                     }
                     if (sDirection == 5)
                     {
                         NLogger.Default.Trace($"Start Searching new Loop {sCount} HoorizonLeft{CenterX}Vertical{CenterY}");
                     }
                     if (ieDocument == null)
                     {
                         try
                         {
                             // WindowFromPoint gives the window under the probe point. Only a
                             // window that answers the registered WM_HTML_GETOBJECT message with a
                             // nonzero LRESULT (within 500 ms) yields a document.
                             IntPtr hwndChild = WindowFromPoint(x, y);
                             int WM_HTML_GETOBJECT = RegisterWindowMessage("WM_HTML_GETOBJECT");
                             UIntPtr res = UIntPtr.Zero;
                             SendMessageTimeout(hwndChild, WM_HTML_GETOBJECT, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 500, out res);
                             if (res.ToUInt32() != 0)
                             {
                                 // The HRESULT is ignored, and exceptions are swallowed below. On
                                 // failure ieDocument stays null and the scan moves to the next
                                 // point.
                                 ObjectFromLresult((int)res.ToUInt32(), ref iid_iHtmlDocument, 0, out ieDocument);
                             }
                         }
                         catch (Exception m_exP)
                         {
                         }
                     }
                     if (ieDocument == null)
                     {
                         // Each probe moves 25 pixels. On a 1080-pixel-high screen the up arm goes
                         // 540, 515, … until y reaches -10 after 22 steps. The arm then switches
                         // and resets to the centre before probing, so the centre is probed again
                         // at the start of each arm.
                         if (sDirection == 1)
                         {
                             y -= 25;
                             if (y <= 0)
                             {
                                 sDirection = 2;
                                 x = CenterX;
                                 y = CenterY;
                                 NLogger.Default.Trace("Finish Searching Up.");
                             }
                             Thread.Sleep(1);
                             continue;
                         }
                         if (sDirection == 2)
                         {
                             x -= 25;
                             if (x <= 0)
                             {
                                 sDirection = 3;
                                 x = CenterX;
                                 y = CenterY;
                                 NLogger.Default.Trace("Finish Searching Left.");
                             }
                             Thread.Sleep(1);
                             continue;
                         }
                         if (sDirection == 3)
                         {
                             x += 25;
                             if (x >= ScreenWidth)
                             {
                                 sDirection = 4;
                                 x = CenterX;
                                 y = CenterY;
                                 NLogger.Default.Trace("Finish Searching Right.");
                             }
                             Thread.Sleep(1);
                             continue;
                         }
                         if (sDirection == 4)
                         {
                             y += 25;
                             if (y >= ScreenHeight)
                             {
                                 sDirection = 5;
                                 x = CenterX;
                                 y = CenterY;
                                 NLogger.Default.Trace("Finish Searching Down.");
                             }
                             Thread.Sleep(1);
                             continue;
                         }
                         // Only direction 5 reaches here. The pass is complete, so the scan
                         // restarts upward and sCount is incremented, which ends the search on the
                         // next iteration.
                         sDirection = 1;
                         x = CenterX;
                         y = CenterY;
                         sCount++;
                         NLogger.Default.Trace("Finish this loop searching.");
                         Thread.Sleep(1);
                         continue;
                     }
                     b = false;

                     NLogger.Default.Trace("3函数执行完毕");

                     // Marshal.GetLastWin32Error only reflects calls declared with SetLastError =
                     // true; the value is logged and not acted on.
                     int errocode = Marshal.GetLastWin32Error();
                     NLogger.Default.Trace("3函数执行完毕" + errocode.ToString());

                     // The coclass cast gives access to getElementsByTagName, createElement and
                     // parentWindow. If it fails, sCount rises to 1 while ieDocument stays set, so
                     // the next iteration exits through the failure branch.
                     doc = ieDocument as HTMLDocument;
                     NLogger.Default.Trace("3函数执行完毕" + doc?.title);

                     if (doc != null)
                         break;
                     NLogger.Default.Trace("3函数执行完毕 未检测到findHtmldom执行成功的结果");
                     sDirection = 1;
                     sCount++;
                     x = CenterX;
                     y = CenterY;
                     Thread.Sleep(100);
                 }

                 // First() requires the document to contain at least one HEAD element.
                 var head = doc.getElementsByTagName("HEAD").Cast<HTMLHeadElement>().First();
                 var htmlScriptElement = (IHTMLScriptElement)doc.createElement("SCRIPT");
                 if (htmlScriptElement != null && head != null)
                 {
                     // The caller's code becomes the body of a global function, with the doubled
                     // braces escaping string.Format. For example, "return 1+1;" becomes "function
                     // UUiFunction(){return 1+1;}", so the script must use return to produce a
                     // value.
                     htmlScriptElement.text = string.Format(
                         @"function UUiFunction(){{{0}}}"
                         , ScriptCode
                         );
                     head.appendChild((IHTMLDOMNode)htmlScriptElement);
                     // Short pause after appending the script element, before the function is
                     // looked up and called.
                     Thread.Sleep(5);
                     var tt = doc.parentWindow;
                     // The input is split on commas into separate string arguments: "a,b" gives
                     // "a" and "b", and an empty input gives one empty string. A value therefore
                     // cannot itself contain a comma.
                     var m_result_ = ScriptArguments.Split(',');
                     try
                     {
                         // The function is called by name on the document's window object through
                         // InvokeScriptMethod.
                         var outresult = InvokeScriptMethod(tt, "UUiFunction", m_result_);

                         b = true;
                         // A script returning nothing (null) yields Data ""; any other value is
                         // stored by its ToString text.
                         if (outresult == null)
                         {
                             LastResult = string.Empty;
                             ResultJson["Data"] = "";
                         }
                         else
                         {
                             LastResult = outresult.ToString();
                             ResultJson["Data"] = LastResult;
                         }
                         ResultJson["Code"] = "0";
                     }
                     catch (Exception ex)
                     {
                         // Any exception from the call gives Code "1" and Data "JS Executing
                         // Error"; the exception message goes only to the trace log.
                         LastResult = $"连续{sCount}次未找到对象，搜索失败！";
                         ResultJson["Code"] = "1";
                         NLogger.Default.Trace($"UUiFunction执行失败{ex.Message}");
                         ResultJson["Data"] = string.Format("JS Executing Error");
                     }
                 }
                 else
                 {
                     LastResult = $"连续{sCount}次未找到对象，搜索失败！";
                     ResultJson["Code"] = "1";
                     ResultJson["Data"] = $"Get DOM Error";
                 }
                 // b is true only when the invoke returned without throwing, so this final step
                 // forces Code to agree with it.
                 if (b == false)
                 {
                     LastResult = $"连续{sCount}次未找到对象，搜索失败！";
                     ResultJson["Code"] = "1";
                 }
                 else
                 { ResultJson["Code"] = "0"; }
                 // Must stay the last step: the caller reads ResultJson as soon as this flag
                 // becomes 1.
                 Owner.scriptDone = 1;
             }));
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            // Polls every 1 ms with no time limit, returning only once the worker sets scriptDone.
            while (true)
            {
                if (scriptDone == 1) break;
                Thread.Sleep(1);
            }
            result_out = ResultJson.ToString();
            NLogger.Default.Trace($"测试输出字符串 {result_out}");
            NLogger.Default.Trace($"测试专用关联ID：{g}");
        }

        /// <summary>
        /// Completion flag shared between the worker thread and the polling caller, where 0 means
        /// running and 1 means done. It is per instance, so an instance handles one call at a time.
        /// </summary>
        private int scriptDone = 0;

        /// <summary>
        /// Locates and raises the target browser by title and url, then runs the script through
        /// DoExecJavaScriptEX. It returns that method's JSON, or Code "1" with a window-lookup
        /// failure when the enumeration runs out of candidates.
        /// </summary>
        public string DoExecJavaScript(string title, string url, string jscode, string input)
        {
            // The title is normalized before being stored. EnumWindowsCallback applies the same
            // helpers to sTitle and to each window text, so both are compared in the same form.
            RegMatchTextChange.DoChangeTitleIE(ref title);
            sTitle = title;
            NLogger.Default.Trace(sTitle);
            TargetHandle = IntPtr.Zero;
            scriptDone = 0;
            // The same centre-cross probe as in DoExecJavaScriptEX, but run on the calling thread
            // with a 1000 ms timeout. It only determines whether any IE document lies under the
            // cross.
            int h = GetSystemMetrics(0);
            int v = GetSystemMetrics(1);
            int o = h / 2;
            int p = v / 2;
            NLogger.Default.Trace("↓这里开始寻找指定title的窗口//#地点1");
            Guid iid_iHtmlDocument = typeof(IHTMLDocument2).GUID;
            int sCount = 0;
            int sDirection = 1;
            int x = o;
            int y = p;
            IHTMLDocument2 ieDocument = null;
            while (true)
            {
                // Stops after one pass without building a failure result here; ieDocument simply
                // stays null.
                if (sCount >= 1)
                {
                    break;
                }

                if (ieDocument == null)
                {
                    try
                    {
                        IntPtr hwndChild = WindowFromPoint(x, y);
                        int WM_HTML_GETOBJECT = RegisterWindowMessage("WM_HTML_GETOBJECT");

                        UIntPtr res = UIntPtr.Zero;

                        SendMessageTimeout(hwndChild, WM_HTML_GETOBJECT, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 1000, out res);
                        if (res.ToUInt32() != 0)
                        {
                            ObjectFromLresult((int)res.ToUInt32(), ref iid_iHtmlDocument, 0, out ieDocument);
                        }
                    }
                    catch (Exception m_exP)
                    {
                    }
                }

                if (ieDocument != null)
                    break;
                if (sDirection == 1)
                {
                    y -= 25;
                    if (y <= 0)
                    {
                        sDirection = 2;
                        x = o;
                        y = p;
                        NLogger.Default.Trace("Finish Searching Up.");
                    }
                    Thread.Sleep(1);
                    continue;
                }
                if (sDirection == 2)
                {
                    x -= 25;
                    if (x <= 0)
                    {
                        sDirection = 3;
                        x = o;
                        y = p;
                        NLogger.Default.Trace("Finish Searching Left.");
                    }
                    Thread.Sleep(1);
                    continue;
                }
                if (sDirection == 3)
                {
                    x += 25;
                    if (x >= h)
                    {
                        sDirection = 4;
                        x = o;
                        y = p;
                        NLogger.Default.Trace("Finish Searching Right.");
                    }
                    Thread.Sleep(1);
                    continue;
                }
                if (sDirection == 4)
                {
                    y += 25;
                    if (y >= v)
                    {
                        sDirection = 5;
                        x = o;
                        y = p;
                        NLogger.Default.Trace("Finish Searching Down.");
                    }
                    Thread.Sleep(1);
                    continue;
                }
                sDirection = 1;
                x = o;
                y = p;
                sCount++;
                NLogger.Default.Trace("Finish this loop searching.");
                Thread.Sleep(1);
            }

            SwitchIEWebbrowser m_Navigate2URL = new SwitchIEWebbrowser();

            bool bFound = false;

            // Three cases. If a document was found and a title is given, SwitchIEWebbrowser must
            // find the browser by title and url. If a document was found and the title is empty,
            // whatever is on screen is accepted. In all other cases, including a failed lookup,
            // bFound stays false and enumeration follows.
            if (ieDocument != null && title != "")
            {
                IHTMLDocument2 document = null;
                IntPtr sIEhwnd = IntPtr.Zero;
                if (m_Navigate2URL.DoFindCurrentWebBrowser(sTitle, url, ref document, ref sIEhwnd))
                {
                    bFound = true;
                    m_Navigate2URL.DoSwitchWindow(sIEhwnd);
                }
            }
            else if (ieDocument != null && title == "")
            {
                bFound = true;
            }

            int iTry = 0;
            if (!bFound)
            {
                // Each attempt enumerates top-level windows. Handles rejected earlier are skipped,
                // so at most 11 candidates (iTry 0 through 10) are tried.
                sArrayWnd.Clear();

                while (iTry <= 10)
                {
                    TargetHandle = IntPtr.Zero;
                    EnumWindows(new EnumWindowsProc(EnumWindowsCallback), 0);

                    // No unseen candidate is left, so iTry is forced to 11 and the check below
                    // reports failure.
                    if (TargetHandle == IntPtr.Zero)
                    {
                        NLogger.Default.Trace($"查找未成功{TargetHandle} {sTitle} {url}");
                        iTry = 11;
                        break;
                    }
                    else
                    {
                        NLogger.Default.Trace($"未找到指定窗口{TargetHandle} {sTitle} {url}");
                    }

                    // The candidate is raised first and only then checked by title and url. A
                    // successful check breaks out with iTry at 10 or less, letting execution
                    // continue.
                    m_Navigate2URL.DoSwitchWindow(TargetHandle);

                    NLogger.Default.Trace($"根据标题获取 {sTitle} {url}对应hwnd后续获取指针");

                    IHTMLDocument2 document = null;
                    IntPtr sIEhwnd = IntPtr.Zero;
                    if (m_Navigate2URL.DoFindCurrentWebBrowser(sTitle, url, ref document, ref sIEhwnd))
                    {
                        NLogger.Default.Trace($"未指针失败{url}次数{iTry}");
                        break;
                    }
                    else
                    {
                        NLogger.Default.Trace($"指针失败{url}次数{iTry}");
                    }

                    // A rejected candidate is remembered so the next enumeration passes over it.
                    sArrayWnd.Add(TargetHandle);

                    iTry++;
                }
            }
            else
            {
                NLogger.Default.Trace($"用户输入已经正确约定{title}");
            }

            //检查是否查找次数已经超过,超过则表示查找失败.
            if (iTry >= 11)
            {
                JObject result1 = new JObject();
                result1["Code"] = "1";
                result1["Data"] = $"查找窗口失败！";
                return result1.ToString();
            }
            else
            { NLogger.Default.Trace("↑完成，回到这里:20行"); }

            // The script runs in whatever IE document the fresh probe from the screen centre finds
            // after the window switching above.
            DoExecJavaScriptEX(title, url, jscode, input, out string result);
            return result;
        }

        //回调 enum window 得到返回值,根据指定title寻找对应窗口
        static bool EnumWindowsCallback(IntPtr hWnd, int lParam)
        {
            // Window text and class name are read into 256-character buffers, so at most 255
            // characters of each are compared.
            StringBuilder sb = new StringBuilder(256);
            StringBuilder sbClass = new StringBuilder(256);

            int res = GetWindowText(hWnd, sb, 256);
            int res2 = GetClassName(hWnd, sbClass, 256);

            StringBuilder aa = sbClass;

            // sTitle is normalized again on every callback, and the window text is normalized with
            // the matching helper.
            RegMatchTextChange.DoChangeTitleIE(ref sTitle);
            RegMatchTextChange.DoChangeBuildStringTitleIE(ref sb);

            string s_b = sb.ToString();
            bool bmarklTitle = false;
            // A window whose text equals this fixed title string is never selected.
            if (s_b == "无标题")
            {
                bmarklTitle = true;
            }

            // The class must equal "MSHTML Provider" regardless of case, and the text must be
            // non-empty. In this branch the text must also equal sTitle under a culture-sensitive
            // CompareTo.
            if ((aa.ToString().ToUpper() == "MSHTML Provider".ToUpper()) && (sb.ToString() != "") && (sb.ToString().CompareTo(sTitle) == 0) && (bmarklTitle == false))
            {
                int cnt = 0;
                for (; cnt < sArrayWnd.Count; cnt++)
                {
                    if (hWnd == sArrayWnd[cnt])
                    {
                        break;
                    }
                }

                // cnt reaches Count only when the scan found no earlier rejection of this handle.
                // The handle is then recorded and false stops the enumeration.
                if (cnt == sArrayWnd.Count)
                {
                    TargetHandle = hWnd;
                    return false;
                }
            }
            else if ((aa.ToString().ToUpper() == "MSHTML Provider".ToUpper()) && (sb.ToString() != "") && (bmarklTitle == false))
            {
                try
                {
                    // Otherwise sTitle is used as a regular expression anchored with \A at the
                    // start of the text, so "Report" matches "Report - Page". Regex characters in
                    // the title keep their meaning, and an invalid pattern throws an exception
                    // that is swallowed, leaving the window unmatched.
                    var mleft = (string.Format(@"\A{0}", sTitle));
                    var mRight = (sb.ToString());
                    string mPattern ="";
                    mPattern += mleft;
                    mPattern +="";
                    if (Regex.IsMatch(mRight, mPattern))
                    {
                        int cnt = 0;
                        for (; cnt < sArrayWnd.Count; cnt++)
                        {
                            if (hWnd == sArrayWnd[cnt])
                            {
                                break;
                            }
                        }

                        if (cnt == sArrayWnd.Count)
                        {
                            TargetHandle = hWnd;
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            // Returning true lets EnumWindows continue to the next top-level window.
            return true;
        }

        /// <summary>
        /// This brings hWnd to the front unless it is the top window itself (another window of the
        /// same process is brought forward too). It always returns true, whether or not the window
        /// actually came forward.
        /// </summary>
        public bool DoSwitchWindow(IntPtr hWnd)
        {
            IntPtr wnd;
            // The window at the top of the Z-order is compared with hWnd; when they are the same,
            // no switching is done.
            wnd = GetTopWindow(IntPtr.Zero);
            GetWindowThreadProcessId(hWnd, out int hPriId);
            GetWindowThreadProcessId(wnd, out int hRealPriId);

            if (hWnd != wnd)
            {
                int hwndTempThread = 0;
                int hwndTempID = 0;

                IntPtr hwndWnd = hWnd;
                IntPtr hwndPrev = GetForegroundWindow();
                hwndTempThread = GetCurrentThreadId();
                // The return value of GetWindowThreadProcessId is the thread id. The foreground
                // window's thread is attached to this thread's input for the SetForegroundWindow
                // call and detached right after.
                hwndTempID = GetWindowThreadProcessId(hwndPrev, out _);

                AttachThreadInput(hwndTempID, hwndTempThread, 1);

                // -1 and -2 are HWND_TOPMOST and HWND_NOTOPMOST. Setting one and then the other
                // lifts the window to the top of the normal windows without leaving it topmost.
                IntPtr hwndInsertAfter = (IntPtr)(-1);
                IntPtr hwndAfter = (IntPtr)(-2);

                // Flags 0x0001 and 0x0002 are SWP_NOSIZE and SWP_NOMOVE, so both SetWindowPos
                // calls keep the window's size and position.
                uint SWP01 = 0x0001;
                uint SWP02 = 0x0002;

                SetWindowPos(hwndWnd, hwndInsertAfter, 0, 0, 0, 0, SWP01 | SWP02);

                SetWindowPos(hwndWnd, hwndAfter, 0, 0, 0, 0, SWP01 | SWP02);


                SetForegroundWindow(hwndWnd);

                AttachThreadInput(hwndTempID, hwndTempThread, 0);

                // Waits 250 ms after switching before returning to the caller.
                System.Threading.Thread.Sleep(250);
            }

            return true;
        }

        /// <summary>
        /// Late-bound call by reflection. On a COM object such as the document's parentWindow,
        /// InvokeMember goes through IDispatch, so a global script function can be called by name
        /// with args passed in order. Failures surface as exceptions to the caller.
        /// </summary>
        private static object InvokeScriptMethod(object inputData, string methodName, params object[] args)
        {
            var inputDataType = inputData.GetType();

            return inputDataType.InvokeMember(
                methodName,
                System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public
                , null, inputData, args);
        }
        #endregion
    }

}
