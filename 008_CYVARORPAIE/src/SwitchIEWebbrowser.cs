/*
 * Finds an Internet Explorer page on screen, checks it against a wanted title and URL, and can
 * bring a window to the foreground. DoFindCurrentWebBrowser calls DoFindWebBrowser, which probes
 * points spreading out from the screen centre. At each point it sends the window there the
 * registered WM_HTML_GETOBJECT message and turns the reply into a browser, document, window and
 * DPI ratios through ObjectFromLresult. Titles are then compared exactly or as a regex, and
 * DoCheckURL compares URLs. EnumWebBrowserWindowsProc is an EnumWindows-style callback that works
 * only through the static fields sTitle, sArrayWnd and sHwnd, which all instances and threads
 * share. Titles pass through RegMatchTextChange to drop the browser suffix before any comparison.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using MSHTML;
using Newtonsoft.Json.Linq;
using SHDocVw;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CYVARO.RPA.IE
{
    /// <summary>
    /// 切换IE浏览器接口实现
    /// </summary>
    public class SwitchIEWebbrowser
    {
        /// <summary>
        /// With this flag, SendMessageTimeout returns without waiting when the target window's
        /// thread is hung; DoFindWebBrowser pairs it with a 500 ms timeout.
        /// </summary>
        public const int SMTO_ABORTIFHUNG = 0x0002;
        /// <summary>
        /// 最大化显示窗口
        /// </summary>
        public const int SW_SHOWMAXIMIZED = 3;
        /// <summary>
        /// 获取指定窗口标题栏文字
        /// </summary>
        public const int WM_GETTEXT = 0x000D;
        //存放所有打开的IE浏览器明细
        public static List<IntPtr> sArrayWnd = new List<IntPtr>();
        //保存EnumWindowsProc返回的句柄
        public static IntPtr sHwnd;
        //保存查找的窗口名称
        public static String sTitle;

        #region 返回窗体指针的委托
        /// <summary>
        /// Matches the EnumWindows callback shape: return true to keep enumerating, false to stop.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);
        #endregion

        #region 内部调用DLL
        /// <summary>
        /// 发送Windows消息
        /// </summary>
        /// <param name="hwnd">窗口句柄</param>
        /// <param name="wMsg">windows 消息指令</param>
        /// <param name="wParam">指定消息处理的附加信息</param>
        /// <param name="lParam">指定消息处理的附加信息</param>
        /// <returns>消息的返回值</returns>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, StringBuilder lParam);
        /// <summary>
        ///  EnumWindows函数，另一种寻找程序的方式。
        /// </summary>
        /// <param name="ewp">回调函数的地指</param>
        /// <param name="lParam">传递指定的应用程序定义值给回调函数</param>
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern int EnumWindows(EnumWindowsProc ewp, int lParam);

        /// <summary>
        /// 查找窗口中指定句柄的文本
        /// </summary>
        /// <param name="hWnd">智定窗口的句柄</param>
        /// <param name="strText">指向欲接收文本的缓冲区指针</param>
        /// <param name="nMaxCount">欲拷贝的最大字符数</param>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int nMaxCount);

        /// <summary>
        /// 查找窗口中指定窗口类的类名
        /// </summary>
        /// <param name="hWnd">指定窗口的句柄</param>
        /// <param name="strText">指向欲接收文本的缓冲区指针</param>
        /// <param name="nMaxCount">欲拷贝的最大字符数</param>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetClassName(IntPtr hWnd, StringBuilder strText, int nMaxCount);

        /// <summary>
        /// 查找窗口的可见性
        /// </summary>
        /// <param name="hWnd">窗口的句柄</param>
        [DllImport("user32")]
        static extern bool IsWindowVisible(int hWnd);

        /// <summary>
        /// 查找窗口中的文本长度
        /// </summary>
        /// <param name="hWnd">窗口的句柄</param>
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern int GetWindowTextLength(int hWnd);

        /// <summary>
        /// 查找窗口顶级上的类名和文本（程序标题）
        /// </summary>
        /// <param name="lpClassName">类名</param>
        /// <param name="lpWindowName">窗口名（标题）</param>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 查找子窗口的类名和文本
        /// </summary>
        /// <param name="hwndParent">父窗口句柄</param>
        /// <param name="hwndChildAfter">开始查找的子窗口句柄</param>
        /// <param name="lpszClass">类名</param>
        /// <param name="lpszWindow">窗口名（标题）</param>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        /// <summary>
        /// 设置指定窗口的显示状态
        /// </summary>
        /// <param name="hWnd">窗口的句柄</param>
        /// <param name="nCmdShow">指定窗口如何显示。查看允许值列表，请查阅ShowWindow函数的说明部分</param>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

        /// <summary>
        /// 获取窗口位置，是相对首页，如果没开首页就是0，0
        /// </summary>
        /// <param name="hWnd">窗口的句柄</param>
        /// <param name="lpRect">结构指针</param>
        [DllImport("user32.dll")]
        public static extern int GetWindowRect(IntPtr hWnd, out HTMLRectEX lpRect);

        /// <summary>
        /// 获取系统的画面数据。画面数据指的是显示器解析度以及每个像素所显示的色彩
        /// </summary>
        /// <param name="nIndex">欲取得的系统资讯</param>
        /// <returns>输出结果的整数值</returns>
        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int nIndex);
        /// <summary>
        /// 设定光标位置
        /// </summary>
        /// <param name="x">要设置的屏幕坐标</param>
        /// <param name="y">要设置的屏幕坐标</param>
        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// 获取指定点的句柄
        /// </summary>
        /// <param name="xPoint">屏幕上希望获取的窗口特定的X坐标</param>
        /// <param name="yPoint">屏幕上希望获取的窗口特定的Y坐标</param>
        [DllImport("user32.dll")]
        static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

        /// <summary>
        /// 获取TOP Window窗口
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        /// <summary>
        /// 获取窗体线程的ID
        /// </summary>
        /// <param name="hwnd">参数指向的线程的ID</param>
        /// <param name="ID">保存返回的线程ID</param>
        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// 获取活动焦点的窗口句柄
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// 获取当前线程的ID
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        /// <summary>
        /// 强制显示窗口，忽略系统设定
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 重新设置窗体的大小
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndlnsertAfter, int X, int Y, int cx, int cy, uint Flags);

        /// <summary>
        /// 将线程和队列绑定
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(int idAttach, int idAttachTo, int fAttach);

        /// <summary>
        /// 载入
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int LoadLibrary(string lpLibFileName);

        /// <summary>
        /// 注册窗口消息
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// 发送超时消息
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessageTimeout(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, out UIntPtr lpdwResult);

        /// <summary>
        /// 发送Windows消息
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int uMsg, int wParam, int lParam);

        /// <summary>
        /// 过去对象句柄
        /// </summary>
        /// <param name="lResult"></param>
        /// <param name="refiid"></param>
        /// <param name="wParam"></param>
        [DllImport("oleacc.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object ObjectFromLresult(UIntPtr lResult,
        [MarshalAs(UnmanagedType.LPStruct)] Guid refiid, IntPtr wParam);

        /// <summary>
        /// 过去窗口接口
        /// </summary>
        [DllImport("OLEACC.DLL", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, out IServiceProvider ppvObject);

        /// <summary>
        /// 获取页面连接
        /// </summary>
        [DllImport("OLEACC.DLL", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, out IHTMLDocument2 ppvObject);

        /// <summary>
        /// 获取页面连接
        /// </summary>
        [DllImport("OLEACC.DLL")]
        public static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, [In, Out][MarshalAs(UnmanagedType.Interface)] ref object ppvObject);
        #endregion

        #region 组件类定义
        /// <summary>
        /// This nested declaration hides System.IServiceProvider inside the class, so
        /// IServiceProvider here always means this COM interface, used to call QueryService on
        /// objects from ObjectFromLresult.
        /// </summary>
        [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComImport]
        public interface IServiceProvider
        {
            /// <summary>
            /// With PreserveSig and a void return, a failing HRESULT is not raised as an exception,
            /// so callers see failure only as a null or wrongly typed ppvObject, which the as-casts
            /// in DoFindWebBrowser check for.
            /// </summary>
            [PreserveSig]
            void QueryService(ref Guid guidService, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out Object ppvObject);
        }
        /// <summary>
        /// Used only to get the HWND of the browser frame so its screen rectangle can be read.
        /// </summary>
        [Guid("00000114-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComImport]
        public interface IOleWindow
        {
            /// <summary>
            /// Without PreserveSig, a failing HRESULT here throws.
            /// </summary>
            void GetWindow(out IntPtr phwnd);
            void ContextSensitiveHelp([In] bool fEnterMode);

        }
        #endregion
        #region 变量定义
        //定义连接IE的ID
        public Guid IID_IWebBrowser2 = typeof(IWebBrowser2).GUID;
        //定义 GUID
        public Guid IID_IServiceProvider = typeof(IServiceProvider).GUID;
        /// <summary>
        /// Each IID is read from the Guid attribute of its interop type, so it always matches the
        /// interface declaration it is used with.
        /// </summary>
        public Guid IID_IHTMLDocument2 = typeof(IHTMLDocument2).GUID;
        public Guid IID_IHTMLWindow2 = typeof(IHTMLWindow2).GUID;
        public Guid IID_IOleWindow = typeof(IOleWindow).GUID;
        public Guid SID_SWebBrowserApp = typeof(IWebBrowserApp).GUID;
        /// <summary>
        /// Service identifier queried in DoFindWebBrowser to get the IOleWindow that yields the
        /// frame HWND.
        /// </summary>
        public Guid SID_SShellBrowser = new Guid("000214E2-0000-0000-C000-000000000046");
        //json对象
        public JObject m_jsonWnd { get; set; }

        #endregion
        #region 类初始化

        /// <summary>
        /// Leaves m_jsonWnd null.
        /// </summary>
        public SwitchIEWebbrowser() { }
        //类初始化
        public SwitchIEWebbrowser(JObject jsonWnd)
        {
            // Stores the JSON object as given, with no checking.
            m_jsonWnd = jsonWnd;
        }
        #endregion
        #region 回调入口
        /// <summary>
        /// 获取所有打开的IE窗体
        /// 	1、获取所有打开的窗体列表
        ///		2、查找IE Frame Notification Bar父节点的窗体句柄
        ///		3、找到窗体标题和参数匹配
        ///		4、找到ActiveXObject的子窗体（可能存在多个）
        /// </summary>
        /// <param name="hWnd">窗体句柄</param>
        /// <param name="lParam">参数</param>
        static private bool EnumWebBrowserWindowsProc(IntPtr hWnd, int lParam)
        {
            //定义字符串
            StringBuilder strText = new StringBuilder(256);
            // Both buffers hold 256 characters, so longer titles or class names are cut off before
            // any comparison.
            StringBuilder strClsText = new StringBuilder(256);
            // bRet marks a window whose title is the blank-page text 空白页; such windows are never
            // selected.
            bool bRet = false;
            //获取窗体标题
            GetWindowText(hWnd, strText, 256);
            //获取窗体类名
            GetClassName(hWnd, strClsText, 256);

            String strClassName = strClsText.ToString();
            //特殊处理htmltitle
            RegMatchTextChange.DoChangeTitleIE(ref sTitle);
            RegMatchTextChange.DoChangeBuildStringTitleIE(ref strText);


            if (strText.ToString() == "空白页")
                bRet = true;

            // Every top-level IEFrame window met during enumeration is maximised, whether or not
            // it matches.
            if (strClassName.ToString().ToUpper() == "IEFRAME")
            {
                ShowWindow(hWnd, SW_SHOWMAXIMIZED);
            }

            //判断窗体是否是IE标签页窗体
            if (strClassName.ToString().ToUpper() == "TABTHUMBNAILWINDOW" && strText.ToString() != "" && !bRet)
            {
                // Only tab-thumbnail windows with a non-empty title other than the blank-page text
                // reach here.
                String strSrcKey = String.Format("{0}", strText.ToString());
                String strTextTemp = strSrcKey;

                // An exact title match is tried first; the regex match below runs only when this
                // fails.
                if (strTextTemp.CompareTo(sTitle) == 0)
                {
                    int i = 0;

                    // sArrayWnd holds handles already taken. A window found in it is skipped so
                    // enumeration moves on to the next tab with a matching title; e.g. with two
                    // tabs titled "Home" and the first one listed, the second is chosen.
                    for (i = 0; i < sArrayWnd.Count; i++)
                    {
                        if (hWnd == sArrayWnd[i])
                        {
                            break;
                        }
                    }

                    // i equals Count only when the loop ran to the end without a break, i.e. the
                    // handle is not yet taken.
                    if (i == sArrayWnd.Count)
                    {
                        //保存句柄
                        sHwnd = hWnd;
                        //直接跳出循环
                        return false;
                    }
                }
                else
                {
                    // sTitle is used as a regex that can match anywhere in the tab title; e.g.
                    // "Order.*" matches "Order 42 list". An invalid pattern throws
                    // ArgumentException, which the empty catch swallows, so that window is passed
                    // over and enumeration goes on.
                    try
                    {
                        String strTemDst = String.Format("{0}", sTitle);
                        String strDstKey = "";
                        strDstKey += strTemDst;//同于处理正则 \ 的问题

                        strDstKey = strDstKey ?? "";
                        //匹配IE title
                        if (System.Text.RegularExpressions.Regex.IsMatch(strSrcKey, strDstKey))
                        {
                            int i = 0;

                            for (i = 0; i < sArrayWnd.Count; i++)
                            {
                                if (hWnd == sArrayWnd[i])
                                {
                                    break;
                                }
                            }

                            if (i == sArrayWnd.Count)
                            {
                                //保存句柄
                                sHwnd = hWnd;
                                //直接跳出循环
                                return false;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {

                    }
                }
            }

            // true keeps EnumWindows moving to the next window.
            return true;
        }
        #endregion

        /// <summary>
        /// 判断 Title url 是否匹配
        /// </summary>
        /// <param name="strTitle">窗口标题</param>
        /// <param name="strUrl">url地址</param>
        /// <param name="htmlDoc2">返回当前页面文档</param>
        /// <param name="ptrTarget">返回当前窗口句柄</param>
        /// <returns>返回</returns>
        public bool DoFindCurrentWebBrowser(String strTitle, String strUrl, ref IHTMLDocument2 htmlDoc2, ref IntPtr ptrTarget)
        {
            // nRetry starts at 1 and becomes 2 before the check below, so the loop body runs once
            // and the Sleep is never reached.
            int nRetry = 1;

            while (true)
            {
                double Dx_Lx = 1;
                double Dy_Ly = 1;
                HTMLRectEX rect;
                // DoFindWebBrowser's fallback path can set htmlDoc2 while returning a null
                // browser, so either one is enough to go on.
                IWebBrowser2 iWeb = DoFindWebBrowser(ref Dx_Lx, ref Dy_Ly, out rect, ref htmlDoc2, ref ptrTarget);
                if (iWeb != null || htmlDoc2 != null)
                {
                    String strSrcUrlText = String.Format("");
                    String strSrcTitleText = String.Format("");
                    String strTempUrl;
                    if (iWeb != null)
                    {
                        try
                        {
                            StringBuilder strText = new StringBuilder(255);
                            // The window caption comes through WM_GETTEXT into a 255-character
                            // buffer and is used only when the document title is empty.
                            SendMessage((IntPtr)iWeb.HWND, WM_GETTEXT, 255, strText);
                            RegMatchTextChange.DoChangeBuildStringTitleIE(ref strText);

                            htmlDoc2 = iWeb.Document as IHTMLDocument2;
                            String strTextDocument = htmlDoc2.title;
                            RegMatchTextChange.DoChangeTitleIE(ref strTextDocument);
                            // The document title is preferred; e.g. a page with an empty title is
                            // compared by its window caption instead.
                            if (strTextDocument != "")
                            {
                                strSrcUrlText = strTextDocument;
                            }
                            else
                            {
                                strSrcUrlText = strText.ToString();
                            }

                            strSrcTitleText = String.Format("{0}", strTitle);
                        }
                        catch (System.Exception ex)
                        {
                            // If reading the caption or the document failed, the document title
                            // alone is tried once more; if that also fails, the method returns
                            // false at once.
                            try
                            {
                                htmlDoc2 = iWeb.Document as IHTMLDocument2;
                                String strText = htmlDoc2.title;
                                RegMatchTextChange.DoChangeTitleIE(ref strText);
                                strSrcUrlText = strText;
                            }
                            catch (System.Exception)
                            {
                                return false;
                            }
                            strSrcTitleText = String.Format("{0}", strTitle);
                        }
                    }
                    else
                    {
                        // Fallback path with no browser object: only the document title is
                        // available.
                        strSrcUrlText = htmlDoc2.title;
                        RegMatchTextChange.DoChangeTitleIE(ref strSrcUrlText);
                        strSrcTitleText = String.Format("{0}", strTitle);
                    }
                    // The page URL is read here because both success branches below may pass it to
                    // DoCheckURL.
                    strTempUrl = htmlDoc2.url;
                    NLogger.Default.Trace(string.Format("Pattern Title {0} {1}", strSrcTitleText, strSrcUrlText));
                    if (strSrcTitleText.CompareTo(strSrcUrlText) == 0)
                    {
                        // An empty strUrl accepts any URL; DoCheckURL is skipped then, so it never
                        // gets an empty expected URL from this method.
                        if (strUrl == "" || DoCheckURL(strUrl, strTempUrl))
                        {
                            return true;
                        }
                        else
                        {
                            // An exact title match with a mismatched URL ends the search with
                            // false; the regex comparison is not tried.
                            return false;
                        }
                    }
                    else
                    {
                        //核查下 url
                        try
                        {
                            // strTitle serves as a regex that can match anywhere in the page
                            // title; e.g. "Report" matches "Monthly Report". An invalid pattern is
                            // logged and the method ends with false.
                            String strTemDst = String.Format("{0}", strSrcTitleText);
                            String strDstKey = "";
                            strDstKey += strTemDst;//同于处理正则 \ 的问题

                            strDstKey = strDstKey ?? "";
                            if (System.Text.RegularExpressions.Regex.IsMatch(strSrcUrlText, strDstKey))
                            {
                                if (strUrl == "" || DoCheckURL(strUrl, strTempUrl))
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            NLogger.Default.Trace(string.Format("Pattern Title Is Error"));
                        }
                    }

                }
                else if (htmlDoc2 == null)
                {
                    NLogger.Default.Trace(string.Format("Web Is NULL"));
                }
                nRetry++;
                if (nRetry > 1)
                {
                    break;
                }

                Thread.Sleep(50);
            }
            //压根都没找到url 对应的issue

            return false;
        }
        /// <summary>
        /// 获取当前打开的webbrowser
        ///		1、从屏幕中心点向四周查找
        ///		2、通过掉用WindowFromPoint获取元素在所有打开窗体中对应的句柄
        /// </summary>
        /// <returns>返回当前打开webbrowser的对象</returns>
        public IWebBrowser2 DoFindWebBrowser(ref double dx_lx, ref double dy_ly, out HTMLRectEX rect, ref IHTMLDocument2 htmlDoc2, ref IntPtr ptrTarget)
        {

            //获取屏幕分辨率的长宽
            int nScreenX = SwitchIEWebbrowser.GetSystemMetrics(0);
            // Indexes 0 and 1 are SM_CXSCREEN and SM_CYSCREEN, the primary screen's width and
            // height in pixels.
            int nScreenY = SwitchIEWebbrowser.GetSystemMetrics(1);

            //设置获取当前屏幕中间点的坐标
            int nPos_X = nScreenX / 2;
            int nPos_Y = nScreenY / 2;
            // rect starts zeroed, so a caller gets an empty rectangle when no frame handle is
            // obtained.
            rect = new HTMLRectEX();
            rect.Top = 0;
            rect.Bottom = 0;
            rect.Left = 0;
            rect.Right = 0;
            int nTry = 0;
            int get_Pos_X = nPos_X;
            int get_Pos_Y = nPos_Y;
            // nDirect 1 to 4 steps up, left, right and down from the centre, 25 px at a time; 5
            // resets and counts a try. With nTry < 1 there is one full sweep; e.g. on 1920x1080
            // from (960,540) that is 22 steps up, 39 left, 39 right and 22 down.
            int nDirect = 1;
            //定义接口
            IWebBrowser2 iWeb = null;
            htmlDoc2 = null;
            //循环枚举所有打开的IE窗体
            while (nTry < 1)
            {
                if (iWeb == null && htmlDoc2 == null)
                {
                    try
                    {
                        //获取指定点的窗体句柄
                        IntPtr hWnd = WindowFromPoint(get_Pos_X, get_Pos_Y);
                        // RegisterWindowMessage gives the same ID for the same name across
                        // processes, so the window's owner knows the message. Only windows that
                        // host an HTML document reply; a zero result means the point has none.
                        int msgID = RegisterWindowMessage("WM_HTML_GETOBJECT");
                        UIntPtr res = UIntPtr.Zero;
                        SendMessageTimeout((IntPtr)hWnd, msgID, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 500, out res);

                        //存在文档
                        if (res.ToUInt32() != 0)
                        {
                            IServiceProvider serviceProvider;
                            // unchecked stops the cast from throwing when the result exceeds
                            // int.MaxValue; the interface comes from the LRESULT through the int
                            // overload.
                            ObjectFromLresult(unchecked((int)res.ToUInt32()), ref IID_IServiceProvider, 0, out serviceProvider);
                            if (serviceProvider != null)
                            {
                                Object webBrowser;
                                // Because of PreserveSig, a failed query leaves webBrowser null or
                                // of another type, and the as-cast below turns that into a null
                                // iWeb.
                                serviceProvider.QueryService(ref SID_SWebBrowserApp,
                                ref IID_IWebBrowser2, out webBrowser);

                                iWeb = webBrowser as IWebBrowser2;
                                Guid guidIOleWindow = IID_IOleWindow;
                                Object IOleWindow;

                                // The shell-browser service yields IOleWindow, whose HWND gives
                                // the frame's screen rectangle in rect.
                                serviceProvider.QueryService(ref SID_SShellBrowser,
                               ref guidIOleWindow, out IOleWindow);

                                IOleWindow fwindow = IOleWindow as IOleWindow;
                                if (fwindow != null)
                                {
                                    IntPtr winrect = IntPtr.Zero;
                                    fwindow.GetWindow(out winrect);
                                    if (winrect != IntPtr.Zero)
                                    {
                                        GetWindowRect(winrect, out rect);
                                    }
                                }

                                Object temWin = null;
                                Guid guidIHTMLWindow = IID_IHTMLWindow2;
                                // The HTML window is queried with its own IID as the service ID;
                                // its screen object supplies the DPI values.
                                serviceProvider.QueryService(ref guidIHTMLWindow, ref guidIHTMLWindow, out temWin);

                                IHTMLWindow2 vWindow = temWin as IHTMLWindow2;
                                if (vWindow != null)
                                {
                                    IHTMLScreen2 screen2 = vWindow.screen as IHTMLScreen2;

                                    if (screen2 != null)
                                    {
                                        long lDeviceXDPI = 0;
                                        long lDeviceYDPI = 0;
                                        long lLogicalXDPI = 0;
                                        long lLogicalYDPI = 0;

                                        lDeviceXDPI = screen2.deviceXDPI;
                                        lDeviceYDPI = screen2.deviceYDPI;

                                        lLogicalXDPI = screen2.logicalXDPI;
                                        lLogicalYDPI = screen2.logicalYDPI;

                                        // Ratio of device to logical DPI; e.g. 144 device and 96
                                        // logical gives 1.5. Without a screen object the caller's
                                        // values stay as passed in, 1 in DoFindCurrentWebBrowser.
                                        dy_ly = (double)lDeviceYDPI / (double)lLogicalYDPI;
                                        dx_lx = (double)lDeviceXDPI / (double)lLogicalXDPI;

                                    }
                                }

                                // ptrTarget is the window under the probe point, not the frame
                                // window.
                                ptrTarget = hWnd;

                                return iWeb;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Runs when anything in the path above throws. It probes the same point
                        // again, takes that window's own rectangle, and asks directly for
                        // IHTMLDocument2 instead of a browser object.
                        IntPtr hWnd = WindowFromPoint(get_Pos_X, get_Pos_Y);
                        GetWindowRect(hWnd, out rect);
                        int msgID = RegisterWindowMessage("WM_HTML_GETOBJECT");
                        UIntPtr res = UIntPtr.Zero;
                        SendMessageTimeout((IntPtr)hWnd, msgID, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 500, out res);

                        //存在文档
                        if (res.ToUInt32() != 0)
                        {
                            ObjectFromLresult(unchecked((int)res.ToUInt32()), ref IID_IHTMLDocument2, 0, out htmlDoc2);
                            if (htmlDoc2 != null)
                            {
                                IHTMLWindow2 window = htmlDoc2.parentWindow;
                                if (window != null)
                                {

                                    // If the window does not cast, serviceProvider is null and
                                    // QueryService throws; the empty catch below takes it, and the
                                    // probe point moves on.
                                    IServiceProvider serviceProvider = window as IServiceProvider;
                                    try
                                    {
                                        //从IServiceProvider检索文档窗口，并获取文档对象
                                        object w = null;
                                        Guid guidIHTMLWindow = IID_IHTMLWindow2;
                                        serviceProvider.QueryService(ref guidIHTMLWindow, ref guidIHTMLWindow, out w);

                                        IHTMLWindow2 vWindow = w as IHTMLWindow2;
                                        if (vWindow != null)
                                        {
                                            // The document is replaced by the one reached through
                                            // the service-provided window.
                                            htmlDoc2 = vWindow.document;
                                            IHTMLScreen2 screen2 = vWindow.screen as IHTMLScreen2;
                                            if (screen2 != null)
                                            {
                                                long lDeviceXDPI = 0;
                                                long lDeviceYDPI = 0;
                                                long lLogicalXDPI = 0;
                                                long lLogicalYDPI = 0;

                                                lDeviceXDPI = screen2.deviceXDPI;
                                                lDeviceYDPI = screen2.deviceYDPI;

                                                lLogicalXDPI = screen2.logicalXDPI;
                                                lLogicalYDPI = screen2.logicalYDPI;

                                                dy_ly = (double)lDeviceYDPI / (double)lLogicalYDPI;
                                                dx_lx = (double)lDeviceXDPI / (double)lLogicalXDPI;

                                            }
                                        }

                                        ptrTarget = hWnd;

                                        // Returns whatever iWeb holds: null unless the first path
                                        // set it before throwing. The caller then relies on
                                        // htmlDoc2.
                                        return iWeb;

                                    }
                                    catch (System.Exception ex1)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }

                // The probe point moves only while nothing has been found. A partial result
                // from a failed attempt is discarded first.
                iWeb = null;
                htmlDoc2 = null;
                if (iWeb == null)
                {
                    if (htmlDoc2 == null)
                    {
                        if (nDirect == 1)
                        {
                            // Each step moves 25 px; Sleep(1) briefly yields between probes.
                            get_Pos_Y -= 25;
                            if (get_Pos_Y <= 0)
                            {
                                nDirect = 2;
                                get_Pos_X = nPos_X;
                                get_Pos_Y = nPos_Y;
                            }
                            Thread.Sleep(1);
                        }
                        else if (nDirect == 2)
                        {
                            get_Pos_X -= 25;
                            if (get_Pos_X <= 0)
                            {
                                nDirect = 3;
                                get_Pos_X = nPos_X;
                                get_Pos_Y = nPos_Y;
                            }
                            Thread.Sleep(1);
                        }
                        else if (nDirect == 3)
                        {
                            get_Pos_X += 25;
                            if (get_Pos_X >= nScreenX)
                            {
                                nDirect = 4;
                                get_Pos_X = nPos_X;
                                get_Pos_Y = nPos_Y;
                            }
                            Thread.Sleep(1);
                        }
                        else if (nDirect == 4)
                        {
                            get_Pos_Y += 25;
                            if (get_Pos_Y >= nScreenY)
                            {
                                nDirect = 5;
                                get_Pos_X = nPos_X;
                                get_Pos_Y = nPos_Y;
                            }
                            Thread.Sleep(1);
                        }
                        else
                        {
                            // After the downward leg, the point goes back to the centre and nTry
                            // reaches 1, which ends the loop.
                            nDirect = 1;
                            get_Pos_X = nPos_X;
                            get_Pos_Y = nPos_Y;
                            nTry++;
                            Thread.Sleep(1);
                        }
                    }
                }
            }

            // Reached only when no probe point gave a result; htmlDoc2 is null here too because it
            // is cleared after each failed probe.
            return null;
        }

        /// <summary>
        /// 切换到对应窗口接口
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        public void DoSwitchWindow(IntPtr hWnd)
        {
            // If the target is the top window itself, nothing is done; another window of the same
            // process is still brought forward.
            IntPtr oldHwnd = SwitchIEWebbrowser.GetTopWindow(IntPtr.Zero);
            int OldDestThread;
            //获取当前焦点窗体
            SwitchIEWebbrowser.GetWindowThreadProcessId(hWnd, out OldDestThread);
            int OldSrcThread;
            SwitchIEWebbrowser.GetWindowThreadProcessId(oldHwnd, out OldSrcThread);
            // GetTopWindow(IntPtr.Zero) returns the window at the top of the Z order; if that is
            // already the target, nothing is done.
            if (hWnd != oldHwnd)
            {
                IntPtr hWndTop = new IntPtr(0);
                //获取当前线程的ID
                int currentThread = 0;
                int focusThread = 0;
                int hAct = 0;
                IntPtr hTarget = hWnd;
                //获取当前活动焦点窗体的句柄
                IntPtr hAct1 = SwitchIEWebbrowser.GetForegroundWindow();
                // GetWindowThreadProcessId returns the thread ID and puts the process ID in its
                // out parameter, so focusThread is the foreground window's thread. Attaching that
                // thread's input to the current one lets SetForegroundWindow take effect from a
                // thread that doesn't own the foreground.
                currentThread = SwitchIEWebbrowser.GetCurrentThreadId();

                //获取当前焦点窗体的ID
                focusThread = SwitchIEWebbrowser.GetWindowThreadProcessId(hAct1, out hAct);
                //两个线程绑定
                SwitchIEWebbrowser.AttachThreadInput(focusThread, currentThread, 1);
                // -1 and -2 are HWND_TOPMOST and HWND_NOTOPMOST; flags 1 and 2 are SWP_NOSIZE and
                // SWP_NOMOVE, so only the Z order changes.
                IntPtr hWndTopMost = new IntPtr(-1); //top
                IntPtr HWND_NOTOPMOST = new IntPtr(-2);
                uint X = 0x0001;
                uint Y = 0x0002;
                // Setting topmost and then clearing it lifts the target above other normal windows
                // without leaving it pinned on top.
                SwitchIEWebbrowser.SetWindowPos(hTarget, hWndTopMost, 0, 0, 0, 0, X | Y); //再有其它窗体调用不会显示在顶上。
                SwitchIEWebbrowser.SetWindowPos(hTarget, HWND_NOTOPMOST, 0, 0, 0, 0, X | Y);//有其它窗体调用会盖住自己。
                SwitchIEWebbrowser.SetForegroundWindow(hTarget);
                // The input attachment is removed once the switch is done.
                SwitchIEWebbrowser.AttachThreadInput(focusThread, currentThread, 0);
                // A 250 ms pause follows the switch before the method returns.
                Thread.Sleep(250);
                NLogger.Default.Trace(string.Format("{0} {1}", "DoSwitchWindow", hWnd));
            }
        }

        /// <summary>
        /// 检测指定的URL Web页
        /// </summary>
        /// <param name="strUrl1"></param>
        /// <param name="strUrl2"></param>
        public bool DoCheckURL(string strUrl1, string strUrl2)
        {
            NLogger.Default.Trace(strUrl1 + " " + strUrl2);

            // Both URLs are lowercased, so the comparison ignores case; a null argument throws
            // here.
            String temSrc = String.Format("{0}", strUrl1.ToLower());
            String strSrcText = "";
            strSrcText = temSrc;

            String temDst = String.Format("{0}", strUrl2.ToLower());
            String strDstText = "";
            strDstText = temDst;

            if (strSrcText.IndexOf("file:///") >= 0)
            {
                strSrcText = strSrcText.Substring(8, strSrcText.Length - 8);
                strSrcText = strSrcText.Replace("\\", "/");
            }
            else if (strSrcText.IndexOf("file://") >= 0)
            {
                strSrcText = strSrcText.Substring(7, strSrcText.Length - 7);
                strSrcText = strSrcText.Replace("\\", "/");
            }

            if (strDstText.IndexOf("file:///") >= 0)
            {
                strDstText = strDstText.Substring(8, strDstText.Length - 8);
                strDstText = strDstText.Replace("\\", "/");
            }
            else if (strDstText.IndexOf("file://") >= 0)
            {
                strDstText = strDstText.Substring(7, strDstText.Length - 7);
                strDstText = strDstText.Replace("\\", "/");
            }
            if (strSrcText.Substring(strSrcText.Length - 1, 1) != "/")
            {
                strSrcText += "/";
            }
            if (strDstText.Substring(strDstText.Length - 1, 1) != "/")
            {
                strDstText += "/";
            }

            NLogger.Default.Trace(strSrcText + " " + strDstText);

            //正则根匹配URL
            if (strSrcText == strDstText)
            {
                return true;
            }

            //匹配 URL
            if (System.Text.RegularExpressions.Regex.IsMatch(strDstText, strSrcText))
            {
                return true;
            }

            return false;
        }
    }
}
