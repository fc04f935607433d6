/*
 * Exposes the automation engine's operations as public methods that each return a JSON reply built
 * from a JMessage object: status 1 for success, 0 for an error carrying the error text, -1 for a
 * cancelled pick, -2 for a find error during capture. Element operations first split the selector
 * into a type and the rest with GuiElement.ParseSelector. A "java" type is sent as a JavaMessage
 * over a named pipe and answered with the Java side's reply text. Every other type is resolved
 * locally with GuiElement.FromSelector and acted on in place. Browser operations share one
 * BrowserController field, and the capture and pipe state is held in instance fields.
 */
using Browser.Automation;
using BrowserBridge;
using ElementErrors;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FreeRDP.Core;
using Geometry;
using CYVARO.RPA.ActionLab;
using CYVARO.RPA.CV;
using CYVARO.RPA.IE;
using CYVARO.RPA.Java;
using CYVARO.RPA.NamedPipeWrapper;
using CYVARO.RPA.Plugin.GUI.Commons.Params;
using CYVARO.RPA.Plugin.Core.Entities;
using RemoteUnlockClient;
using CYVARO.RPA.WinAutomation.CommonUtility;
using static CYVARO.RPA.Windows.UIANode;
using InternetExplorerAutomation;
using Newtonsoft.Json.Linq;
using ScreenCapture;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using UiNode = UiAutomation.Nodes.AutomationGuiNode;
using ImageNode = RpaGuiAutomation.AutomationGuiNode;

namespace CYVARO.RPA
{
    /// <summary>
    /// SDK入口类
    /// </summary>
    public class SDK
    {
        #region 变量

        /// <summary>
        /// 捕获结果选择器
        /// </summary>
        private string captureSelector;

        /// <summary>
        /// WebDriver
        /// </summary>
        private BrowserController browserController;

        private InputHook inputHook;

        //屏幕DPI缩放变量
        public enum DeviceCap
        {
            /// <summary>
            /// Values passed as the index argument of GetDeviceCaps. GetScaler passes the raw
            /// numbers 10 and 117 rather than these names; in this table they are VERTRES and
            /// DESKTOPVERTRES.
            /// </summary>
            DRIVERVERSION = 0,
            TECHNOLOGY = 2,
            HORZSIZE = 4,
            VERTSIZE = 6,
            HORZRES = 8,
            /// <summary>
            /// Index 10, read by GetScaler as the divisor of the scale factor.
            /// </summary>
            VERTRES = 10,
            BITSPIXEL = 12,
            PLANES = 14,
            NUMBRUSHES = 16,
            NUMPENS = 18,
            NUMMARKERS = 20,
            NUMFONTS = 22,
            NUMCOLORS = 24,
            PDEVICESIZE = 26,
            CURVECAPS = 28,
            LINECAPS = 30,
            POLYGONALCAPS = 32,
            TEXTCAPS = 34,
            CLIPCAPS = 36,
            RASTERCAPS = 38,
            ASPECTX = 40,
            ASPECTY = 42,
            ASPECTXY = 44,
            SHADEBLENDCAPS = 45,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
            SIZEPALETTE = 104,
            NUMRESERVED = 106,
            COLORRES = 108,
            //添加打印机相关常量
            PHYSICALWIDTH = 110, // Physical Width in device units
            PHYSICALHEIGHT = 111, // Physical Height in device units
            PHYSICALOFFSETX = 112, // Physical Printable Area x margin
            PHYSICALOFFSETY = 113, // Physical Printable Area y margin
            SCALINGFACTORX = 114, // Scaling factor x
            SCALINGFACTORY = 115, // Scaling factor y
            VREFRESH = 116, // Current vertical refresh rate of the display device (for displays only) in Hz
            /// <summary>
            /// Index 117, read by GetScaler as the dividend of the scale factor.
            /// </summary>
            DESKTOPVERTRES = 117, // Vertical height of entire desktop in pixels
            DESKTOPHORZRES = 118,  // Horizontal width of entire desktop in pixels
            BLTALIGNMENT = 119  // Preferred blt alignment
        }
        #endregion

        #region Reday
        /// <summary>
        /// Marks the process as DPI aware, so window and screen coordinates read afterwards are
        /// physical pixels rather than scaled ones. The constructor calls it once and
        /// CapturePosition calls it again before reading bounds.
        /// </summary>
        [DllImportAttribute("user32.dll", EntryPoint = "SetProcessDPIAware")]
        internal static extern bool SetProcessDPIAware();

        /// <summary>
        /// Reads one device capability for a device context. GetScaler is the only caller shown.
        /// </summary>
        [DllImportAttribute("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int index);

        /// <summary>
        /// SDK构造函数
        /// </summary>
        public SDK()
        {
#pragma warning disable CS0618 // 类型或成员已过时
            // Runs first, before any form or automation object exists, so every bounding rectangle
            // read later by this instance is in physical pixels.
            SetProcessDPIAware();
#pragma warning restore CS0618 // 类型或成员已过时

            // Created once here and reused by every CapturePosition call; StartTracking resets it
            // before each ShowDialog.
            cursorPositionForm = new CursorPositionForm();
            NLogger.Default.Info($"SDK构造函数");
            // Returns at once. Configurations.Load runs on a pool thread, so the constructor and
            // any early SDK call can run before loading finishes.
            LoadConfigurations();
            //对线程池线程数进行最小设置
            ThreadPool.SetMinThreads(10, 10);
            // 连接Java进程的命名管道 (as 029's PipeServiceWraper): connects in the background, again after a loss.
            pipeclient = new NamedPipeClient<JavaMessage>("CYVARO.RPA.Java", ".");
            // Handlers are attached before Start so the first connection's Connected event cannot
            // be missed.
            pipeclient.Connected += Pipeclient_Connected;
            // Every message the Java side sends lands in OnMessage, which either drops it as a
            // late reply or hands it to the caller waiting in WaitJavaReply.
            pipeclient.ServerMessage += OnMessage;
            pipeclient.AutoReconnect = true;
            // Starts the background connection loop. With AutoReconnect on, a lost pipe is retried
            // and each new connection raises Connected again.
            pipeclient.Start();
            // A java call pushes at once and a message pushed before the connection is lost: wait for it a little.
            semaConnect.WaitOne(1000);
        }

        /// <summary>
        /// Loads the configuration without blocking the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadConfigurations()
        {
            // The task is not awaited or stored, so a failure inside Configurations.Load does not
            // reach the constructor.
            Task.Run(() =>
            {
                Configurations.Load();
            });
        }

        /// <summary>
        /// Chrome需要发布的接口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChromeRelease()
        {

            // Ends the shared browser automation connection. Capture, both Highlighting overloads
            // and CloseAll also call this.
            BrowserAutomationClient.StopConnection();
            NLogger.Default.Info($"Release Chrome");
        }

        //释放类型的设置
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Stops the Java pipe client. After this, any Java request pushes onto a stopped pipe
            // and WaitJavaReply times out after 10 s with a ServiceIsFail reply.
            this.pipeclient.Stop();
            // Releases the Java node resources after the pipe is stopped.
            JavaNode.Dispose();
            NLogger.Default.Info($"Release All");
        }

        //多屏休眠的设置
        public static bool OccupyScreen { [MethodImpl(MethodImplOptions.NoInlining)] get => GuiElement.occupyScreen; [MethodImpl(MethodImplOptions.NoInlining)] set => GuiElement.occupyScreen = value; }
        #endregion

        #region 多进程通讯

        /// <summary>
        /// 管道通讯
        /// </summary>
        public NamedPipeClient<JavaMessage> pipeclient;
        /// <summary>
        /// Set by Pipeclient_Connected. The constructor waits on it once, for at most 1 s, and
        /// carries on whether or not a connection was made.
        /// </summary>
        AutoResetEvent semaConnect = new AutoResetEvent(false);
        /// <summary>
        /// Holds the excuteResult text of the latest accepted Java reply. Java-branch methods
        /// return it as is once WaitJavaReply reports success.
        /// </summary>
        string msgRet;
        /// <summary>
        /// Signalled by OnMessage when a reply is accepted. Each Java request resets it right
        /// before PushMessage; otherwise a reply signalled for an earlier request would end the
        /// next wait at once and return the old msgRet. Being a ManualResetEvent, it stays set
        /// until the next Reset.
        /// </summary>
        ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// Replies still owed to Java requests that timed out on a live connection; each such late
        /// reply is dropped, so it cannot answer a later request.
        /// </summary>
        int staleJavaReplies;
        /// <summary>
        /// Guards staleJavaReplies, msgRet and the allDone signal, so that the decision to drop a
        /// reply and the decision to count a timed-out request as stale cannot interleave.
        /// </summary>
        readonly object javaReplyLock = new object();
        /// <summary>
        /// Shared cursor tracking dialog used by CapturePosition.
        /// </summary>
        CursorPositionForm cursorPositionForm;
        /// <summary>
        /// Shared picker used by ParseCV.
        /// </summary>
        ScreenCapturePicker screenCapturePicker = new ScreenCapturePicker();

        /// <summary>
        /// 根据命名管道建立的连接实例
        /// </summary>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Pipeclient_Connected(NamedPipeConnection<JavaMessage, JavaMessage> e)
        {
            // Runs on each connection, including every reconnect made by AutoReconnect.
            NLogger.Default.Info($"多进程连接成功");
            // A new connection carries no reply to a request sent on an earlier one.
            lock (javaReplyLock)
            {
                // Example: one request timed out while connected, so the count is 1. The pipe then
                // drops and reconnects. The old reply can no longer arrive, so keeping the count
                // would wrongly discard the first reply on the new connection.
                staleJavaReplies = 0;
            }
            // Releases the constructor's one-second wait; later sets have no waiter until the next
            // AutoResetEvent wait.
            semaConnect.Set();
        }     

        /// <summary>
        /// 消息入队线程实例完成任务
        /// </summary>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMessage(NamedPipeConnection<JavaMessage, JavaMessage> e, JavaMessage m)
        {
            // The lock makes the stale check, the msgRet write and the signal a single step with
            // respect to WaitJavaReply's timeout handling.
            lock (javaReplyLock)
            {
                // Each request that timed out on a live connection owes one reply. That reply
                // comes back first and must not be taken as the answer to the current request.
                if (staleJavaReplies > 0)
                {
                    // Example: request A times out, so the count becomes 1. Request B is sent. A's
                    // late reply arrives here, drops the count to 0 and returns. B's reply is then
                    // accepted normally.
                    staleJavaReplies--;
                    return;
                }
                // Stored before the signal so the waiter reads this reply's text, not an older
                // one.
                msgRet = m.excuteResult;
                allDone.Set();
            }
        }

        /// <summary>
        /// Waits at most 10 s for the reply to the Java request just pushed. On a timeout on a live
        /// connection the reply may still come; it is then counted as stale and dropped.
        /// </summary>
        private bool WaitJavaReply()
        {
            // Fast path: the reply arrived within 10 seconds. Most Java calls finish here.
            if (allDone.WaitOne(10 * 1000))
                return true;
            // Taken after the timed wait fails. OnMessage cannot accept a reply while this lock is
            // held, so the check and the count below see one consistent state.
            lock (javaReplyLock)
            {
                // A reply can be accepted between the timed wait failing and this lock being
                // taken. A zero-time check catches it, and the request is then answered rather
                // than counted as stale.
                if (allDone.WaitOne(0))
                    return true;
                // Only on a live connection can the reply still arrive. After a drop the reconnect
                // resets the count to zero, so counting here would be undone anyway.
                if (pipeclient.isConnected)
                    staleJavaReplies++;
            }
            // The caller then answers with a ServiceIsFail error for its own component.
            return false;
        }

        #endregion

        #region Capture 拾取UI元素或者生成锚定图片

        /// <summary>
        /// The reply being built by the current Capture or CaptureByRegion call. It is a field so
        /// GuiElement_OnCanceled, which runs during the overlay dialog, can mark it cancelled.
        /// </summary>
        JMessage jMessage;
        /// <summary>
        /// Element handed to UIElement_OnSelected during the current pick. It is cleared before
        /// each pick, so null afterwards means nothing was selected.
        /// </summary>
        GuiElement uiElement;

        /// <summary>
        /// 图像捕获
        /// </summary>
        /// <param name="isCVCapture">是否CV捕获</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Capture(string filepath, bool isCVCapture, string cvServer, int InspectStatus = 0)
        {
            // Runs the interactive element picker as a modal overlay and returns the picked
            // element's data as JSON. The selection and cancel callbacks fill captureSelector,
            // uiElement and jMessage while ShowDialog is blocking.
            NLogger.Default.Trace($"Capture()");

            jMessage = new JMessage();
            jMessage.status = 1;

            // Clears any result left from an earlier pick, so a cancelled or failed pick cannot
            // return an old selector.
            captureSelector = string.Empty;
            uiElement = null;

            JavaNode.isHasJavaEnv = true;
            try
            {
                // A CV capture needs the CV server address. An empty one fails before any overlay
                // is shown, and the RPAException catch turns it into a status 0 reply.
                if (isCVCapture && string.IsNullOrEmpty(cvServer))
                {
                    throw new ElementException(eErrorMessageType.CVServerAddress);
                }

                // Registered on the static GuiElement before highlighting starts, so the callbacks
                // of this call reach this instance's fields.
                GuiElement.OnSelected = UIElement_OnSelected;
                GuiElement.OnCanceled = GuiElement_OnCanceled;

                GuiElement.StartElementHighlight(filepath, isCVCapture, cvServer, InspectStatus);

                // The overlay must be hidden before ShowDialog, because ShowDialog cannot be
                // called on a form that is already visible.
                GuiElement.overlayForm.Visible = false;
                if (!isCVCapture)
                {
                    GuiElement.overlayForm.inspectorStatus.Show();
                }
                // Blocks until the overlay closes. The pick result or the cancel arrives through
                // the callbacks set above.
                GuiElement.overlayForm.ShowDialog();
                if (!isCVCapture)
                {
                    GuiElement.overlayForm.inspectorStatus.Close();
                }

                // Ends the browser connection the picker may have opened, whatever the outcome.
                BrowserAutomationClient.StopConnection();

                // Checked in order, so an exception error wins over a find error and both win over
                // a pause message. Only when none is set is the selector turned into view data.
                if (!string.IsNullOrEmpty(GuiElement.overlayForm.ExceptionError))
                {
                    jMessage.status = 0;
                    jMessage.message = GuiElement.overlayForm.ExceptionError;
                }
                else if (!string.IsNullOrEmpty(GuiElement.overlayForm.FindError))
                {
                    jMessage.status = -2;
                    jMessage.message = GuiElement.overlayForm.FindError;
                }
                else if (!string.IsNullOrEmpty(GuiElement.overlayForm.IsPause))
                {
                    // Status stays as set, so a pause is reported with the pause text and no info.
                    jMessage.message = GuiElement.overlayForm.IsPause;
                }
                else
                {
                    // Reached after a pick or a cancel. After a cancel, GuiElement_OnCanceled has
                    // already set status -1 and emptied captureSelector, and the empty selector is
                    // what gets passed here.
                    jMessage.info = ExtractViewData.VisualViewData(captureSelector);
                }
            }
            catch (RPAException rpa)
            {
                // Tags the error with this operation's component before its text is read.
                rpa.ComponentType = eComponentType.ElementSelector;
                jMessage.status = 0;
                jMessage.message = rpa.ErrorMessage;
                // Closes the overlay if the error left it open, so the next capture can show it
                // again.
                if (GuiElement.overlayForm.Visible)
                {
                    GuiElement.overlayForm.Close();
                }
            }
            catch (Exception ex)
            {
                if (GuiElement.overlayForm.Visible)
                {
                    GuiElement.overlayForm.Close();
                }
                // Unlike the RPAException path, the reply is built from this new exception at once
                // and jMessage is not used.
                RPAException rpa = new RPAException(eErrorMessageType.DefaultErrroMessage, eComponentType.ElementSelector, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(jMessage);
            return StringToUniCode(result);
        }


        /// <summary>
        /// 坐标捕获
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CapturePosition(int type)
        {
            // Lets the user point at a screen position and returns {positiontype, x, y}. Status -1
            // means the dialog was not confirmed, and 0 means an error.
            JMessage jmsg = new JMessage();
            jmsg.status = 1;
            try
            {
                Rectangle rrr = Rectangle.Empty;
                SetProcessDPIAware();
                // Type 0 tracks over the whole desktop. Any other value tracks over the foreground
                // window, or over the desktop when that window has no automation element.
                if (type == 0)
                {
                    rrr = UIAAutomation.GetDesktop().BoundingRectangle;
                }
                else
                {
                    IntPtr foregroudWindow = UiCommon.GetForegroundWindow();
                    AutomationElement fff = UIAAutomation.FromHandle(foregroudWindow);
                    if (fff != null)
                    {
                        rrr = fff.BoundingRectangle;
                    }
                    else
                    {
                        rrr = UIAAutomation.GetDesktop().BoundingRectangle;
                    }
                }
                // The tracking form is reset with the type and the area before each use. MouseMove
                // reads positiontype 0 as screen coordinates and any other value as an offset from
                // the foreground window's top-left corner, so the two must agree.
                cursorPositionForm.StartTracking(type, rrr);
                if (cursorPositionForm.ShowDialog() == DialogResult.OK)
                {
                    var data = new PositionData();
                    data.positiontype = type;
                    data.x = cursorPositionForm.CursorResult.X;
                    data.y = cursorPositionForm.CursorResult.Y;
                    // The position is nested JSON: it is serialised to a string and placed in
                    // info, so the outer reply holds it as text.
                    jmsg.info = JsonHelper.JsonByNewtonJson(data);
                }
                else
                {
                    jmsg.status = -1;
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                jmsg.status = 0;
                jmsg.message = ex.Message;
            }

            string result = JsonHelper.JsonByNewtonJson(jmsg);
            return StringToUniCode(result);
        }

        /// <summary>
        /// 区域图像捕获
        /// </summary>
        /// <param name="filepath">捕获文件保存路径</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CaptureByRegion(string filepath)
        {
            // Picks an element, then lets the user drag a region inside its screenshot, and
            // returns the element's selector array with the region appended as a last item.
            jMessage = new JMessage();
            jMessage.status = 1;

            captureSelector = string.Empty;
            uiElement = null;
            try
            {
                GuiElement.OnSelected = UIElement_OnSelected;
                GuiElement.OnCanceled = GuiElement_OnCanceled;

                // Starts the region highlighter. When the user picks, UIElement_OnSelected stores
                // uiElement and a selector already carrying fullPath in its first item.
                GuiElement.StartCVRegionHighlight(filepath);

                GuiElement.overlayForm.Visible = false;
                GuiElement.overlayForm.ShowDialog();

                // Null here means the pick was cancelled or never made. The region step is then
                // skipped, and the reply carries whatever the cancel callback or the checks below
                // set.
                if (uiElement != null)
                {
                    // The region dialog shows the element's own bitmap, bounded by its rectangle,
                    // and saves to the same file path.
                    CVScreenWnd cvScreenWnd = new CVScreenWnd(uiElement.BoundingRectangle, uiElement.rpaBitmap, filepath);
                    if (cvScreenWnd.ShowDialog() == DialogResult.OK)
                    {
                        Rectangle rect = new Rectangle();
                        Point point1 = cvScreenWnd.startPoint;
                        Point point2 = cvScreenWnd.endPoint;
                        rect.X = point1.X;
                        rect.Y = point1.Y;
                        // Width and height are end minus start, so a drag up or to the left stores
                        // negative sizes. ExecuteCV and GetTextByCV turn them back into a positive
                        // region. Example: a drag from (100,50) to (60,80) stores x 100, y 50,
                        // width -40, height 30.
                        rect.Width = point2.X - point1.X;
                        rect.Height = point2.Y - point1.Y;
                        JObject jo = new JObject();
                        jo.Add("x", rect.X);
                        jo.Add("y", rect.Y);
                        jo.Add("width", rect.Width);
                        jo.Add("height", rect.Height);
                        // captureSelector must hold a JSON array here. The region object goes last
                        // because ExecuteCV and GetTextByCV read the last item as the region.
                        JArray ja = JArray.Parse(captureSelector);
                        ja.Add(jo);
                        // Sets fullPath on the first item again, replacing the value added in
                        // ConvertCaptureResults.
                        ja[0]["fullPath"] = filepath;
                        captureSelector = ja.ToString();
                    }
                    else
                    {
                        // Closing the region dialog without OK returns the cancel reply at once,
                        // without checking the overlay errors.
                        jMessage.status = -1;
                        jMessage.message = "取消CV捕获";
                        string rrr_11 = JsonHelper.JsonByNewtonJson(jMessage);
                        return StringToUniCode(rrr_11);
                    }
                }

                // On success, info is the selector array as text. After a cancelled pick it is the
                // empty string left by GuiElement_OnCanceled, with status -1.
                if (!string.IsNullOrEmpty(GuiElement.overlayForm.ExceptionError))
                {
                    jMessage.status = 0;
                    jMessage.message = GuiElement.overlayForm.ExceptionError;
                }
                else
                {
                    jMessage.info = captureSelector;
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.SelectCVRegion;
                jMessage.status = 0;
                jMessage.message = rpa.ErrorMessage;
                if (GuiElement.overlayForm.Visible)
                {
                    GuiElement.overlayForm.Close();
                }
            }
            catch (Exception ex)
            {
                // Any non-RPA failure, such as an unparsable selector, is reported as
                // ElementNotFound for the region component.
                RPAException fdgt = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.SelectCVRegion, ex);
                jMessage.status = 0;
                jMessage.message = fdgt.ErrorMessage;
                if (GuiElement.overlayForm.Visible)
                {
                    GuiElement.overlayForm.Close();
                }
            }

            string result = JsonHelper.JsonByNewtonJson(jMessage);
            return StringToUniCode(result);
        }

        /// <summary>
        /// CV区域捕获
        /// </summary>
        /// <param name="filePath">捕获文件保存路径</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CaptureCV(string filePath)
        {
            // Lets the user drag a region over the screen area from GuiElement.zintersectPoint and
            // returns a two-item array: an item with an empty filePath, then the region.
            JMessage j = new JMessage();
            j.status = 1;

            try
            {
                // No element pick comes first here, unlike CaptureByRegion, so the reply has no
                // selector data besides the region.
                CVScreenWnd cvScreenWnd = new CVScreenWnd(GuiElement.zintersectPoint(), filePath);
                if (cvScreenWnd.ShowDialog() == DialogResult.OK)
                {
                    Rectangle rect = new Rectangle();
                    Point point1 = cvScreenWnd.startPoint;
                    Point point2 = cvScreenWnd.endPoint;
                    rect.X = point1.X;
                    rect.Y = point1.Y;
                    rect.Width = point2.X - point1.X;
                    // Same end-minus-start rule as CaptureByRegion, so the sizes may be negative.
                    rect.Height = point2.Y - point1.Y;
                    JArray ja = new JArray();
                    JObject jo = new JObject();
                    jo.Add("filePath", "");
                    JObject jo1 = new JObject();
                    jo1.Add("x", rect.X);
                    jo1.Add("y", rect.Y);
                    jo1.Add("width", rect.Width);
                    jo1.Add("height", rect.Height);
                    // Item order matters: ExecuteCV and GetTextByCV take the last item as the
                    // region.
                    ja.Add(jo);
                    ja.Add(jo1);
                    j.info = ja.ToString();
                }
                else
                {
                    j.status = -1;
                    j.message = "取消CV捕获";
                }
            }
            catch (Exception ex)
            {
                // This overload takes a GUI type as well, and the error text comes from it with
                // the CVCapture message type.
                RPAException rpaEx = new RPAException(eGuiType.DefaultErrro, eErrorMessageType.CVCapture, eComponentType.SelectCVRegion, ex);
                return RPAExceptionErroMessage(rpaEx);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        /// <summary>
        /// CV执行
        /// </summary>
        /// <param name="selector">选择器，最后一项是区域</param>
        /// <param name="textToFind">搜索的文本</param>
        /// <param name="server">CV服务器端地址</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ExecuteCV(string selector, string textToFind, string server)
        {
            // Screenshots the region stored as the last item of the selector, sends it to the CV
            // server, finds the first recognised text whose name contains textToFind, and returns
            // the screen point at the centre of that text's box.
            JMessage msg = new JMessage();
            msg.status = 1;

            try
            {
                // The selector must be a JSON array whose last item is a JSON object with x, y,
                // width and height. Anything else throws and gets the ElementNotFound reply.
                JArray ja = JArray.Parse(selector);
                JObject jo = (JObject)ja.Last<JToken>();
                int x = (int)jo.GetValue("x");
                int y = (int)jo.GetValue("y");
                // An upward or leftward drag stores negative sizes; the region then starts that
                // far left or up of where the drag began.
                int width = (int)jo.GetValue("width");
                int height = (int)jo.GetValue("height");
                // Example: x 100, width -40 gives x 60 and width 40. With a positive width, x
                // stays as it is.
                x = Math.Min(x, x + width);
                y = Math.Min(y, y + height);
                width = Math.Abs(width);
                height = Math.Abs(height);
                Bitmap secBitmap = GuiElement.GetSreenShot(new Rectangle(x, y, width, height));
                // The server reply must be a JSON array. Each item is an object whose property
                // names are recognised texts and whose values hold corner points.
                JArray cvResult = JArray.Parse(GetCvResult(secBitmap, server));
                int xC = 0;
                int yC = 0;
                int widthC = 0;
                int heightC = 0;
                // Items are scanned in array order and properties in object order; the first name
                // that matches ends the search.
                foreach (JToken jt in cvResult.Children())
                {
                    JObject jObject = jt as JObject;
                    foreach (JProperty jp in jObject.Properties())
                    {
                        // Every recognised text is written to the trace log, including those
                        // scanned before a match.
                        NLogger.Default.Trace(jp.Name);
                    }
                    // The match is ordinal and case-sensitive. An empty textToFind matches every
                    // name, so the first property of the first object wins.
                    IEnumerable<JProperty> jPs = jObject.Properties().Where<JProperty>(p => p.Name.Contains(textToFind));
                    JProperty jProperty = jPs.FirstOrDefault<JProperty>();
                    if (jProperty != null)
                    {
                        var tl = ((JObject)jProperty.Value).GetValue("tl");
                        var bl = ((JObject)jProperty.Value).GetValue("bl");
                        var br = ((JObject)jProperty.Value).GetValue("br");
                        var tr = ((JObject)jProperty.Value).GetValue("tr");
                        // Each corner is an [x, y] pair, with First() the x and Last() the y. The
                        // box's left is the smaller x of the top corners, its top the smaller y of
                        // the left corners, its right the larger x of the bottom corners and its
                        // bottom the larger y of the right corners.
                        xC = (int)tl.First() < (int)tr.First() ? (int)tl.First() : (int)tr.First();
                        yC = (int)tl.Last() < (int)bl.Last() ? (int)tl.Last() : (int)bl.Last();
                        int cWidthMax = (int)bl.First() > (int)br.First() ? (int)bl.First() : (int)br.First();
                        int cHeightMax = (int)br.Last() > (int)tr.Last() ? (int)br.Last() : (int)tr.Last();
                        // Example: tl [10,5], tr [50,6], bl [11,25], br [52,24] give xC 10, yC 5,
                        // right 52, bottom 24, so widthC 42 and heightC 19.
                        widthC = cWidthMax - xC;
                        heightC = cHeightMax - yC;
                        break;
                    }
                }
                // All four values still zero is taken as "not found". A box computed as exactly
                // zero everywhere is reported the same way.
                if (xC != 0 || yC != 0 || widthC != 0 || heightC != 0)
                {
                    Point p = new Point();
                    // Box coordinates are relative to the screenshot, so the region origin is
                    // added. Continuing the example with region origin (60,50): xs 70 and ys 55.
                    int xs = x + xC;
                    int ys = y + yC;
                    // Centre by integer division: 70 + 42/2 = 91 and 55 + 19/2 = 64, so the reply
                    // point is (91,64).
                    p.X = xs + (widthC / 2);
                    p.Y = ys + (heightC / 2);
                    // The point is serialised and placed in info as nested JSON text.
                    msg.info = JsonHelper.JsonByNewtonJson(p);
                }
                else
                {
                    RPAException rpaEx = new RPAException(eGuiType.DefaultErrro, eErrorMessageType.ElementNotFound, eComponentType.CVExecution);
                    return RPAExceptionErroMessage(rpaEx);
                }
            }
            catch (Exception ex)
            {
                RPAException rpaEx = new RPAException(eGuiType.DefaultErrro, eErrorMessageType.ElementNotFound, eComponentType.CVExecution, ex);
                return RPAExceptionErroMessage(rpaEx);
            }

            string result = JsonHelper.JsonByNewtonJson(msg);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTextByCV(string selector, string server)
        {
            // Screenshots the selector's region and returns every text the CV server recognised,
            // as a JSON list of strings.
            JMessage j = new JMessage();
            j.status = 1;

            try
            {
                JArray ja = JArray.Parse(selector);
                JObject jo = (JObject)ja.Last<JToken>();
                int x = (int)jo.GetValue("x");
                int y = (int)jo.GetValue("y");
                // As in ExecuteCV, a region dragged upward or leftward starts where the drag ended.
                int width = (int)jo.GetValue("width");
                int height = (int)jo.GetValue("height");
                // Same normalisation as ExecuteCV: a negative size moves the origin left or up by
                // its amount.
                x = Math.Min(x, x + width);
                y = Math.Min(y, y + height);
                width = Math.Abs(width);
                height = Math.Abs(height);
                Bitmap secBitmap = GuiElement.GetSreenShot(new Rectangle(x, y, width, height));
                JArray cvResult = JArray.Parse(GetCvResult(secBitmap, server));
                List<string> list = new List<string>();
                // Names are collected from every item in server order, so a text recognised twice
                // appears twice.
                foreach (JToken jt in cvResult.Children())
                {
                    foreach (JProperty jp in (jt as JObject).Properties())
                    {
                        list.Add(jp.Name);
                    }
                }
                // With no recognised text, info is left unset and the reply still has status 1.
                if (list.Count > 0)
                {
                    j.info = JsonHelper.JsonByNewtonJson(list);
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                return RPAExceptionErroMessage(new RPAException(eGuiType.DefaultErrro, eErrorMessageType.ElementNotFound, eComponentType.CVExecution, ex));
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetCvResult(Bitmap secBitmap, string server)
        {
            // The screenshot is sent as base64 text inside the PayloadV2 JSON body of a POST to
            // the given server.
            String base64 = ImageHelper.Bitmap2Base64(secBitmap);
            HttpItem item = new HttpItem();
            item.URL = server;
            item.Method = "Post";
            var data = new PayloadV2()
            {
                image = base64
            };
            var jsonData = JsonHelper.JsonByNewtonJson(data);
            item.Postdata = jsonData;
            // Returns the raw response body. Both callers parse it as a JSON array, so any other
            // reply makes them throw into their error replies.
            return (new HttpHelper()).GetHtml(item).Html;
        }

        /// <summary>
        /// UI拾取结果回调
        /// </summary>
        /// <param name="element">结果返回</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UIElement_OnSelected(GuiElement element)
        {
            // Runs during the capture dialogs. It stores the element for CaptureByRegion and the
            // selector, with the bitmap path added, for both capture methods.
            uiElement = element;
            captureSelector = ConvertCaptureResults(element.Selector, element.Bitmappath);
        }

        /// <summary>
        /// 给生成的捕获结果添加一个bitmap路径，以便后续调用的时候，调用OK对比 
        /// </summary>
        /// <param name="oldselecor"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ConvertCaptureResults(string oldselecor, string filepath)
        {
            try
            {
                // The selector must be a JSON array. A parse failure is caught below and the text
                // is returned unchanged.
                JArray ja = JArray.Parse(oldselecor);
                // Only the first item gets the path. An empty array has no first item and is
                // returned as "[]".
                var ss = ja?.FirstOrDefault();
                if (ss != null)
                {
                    (ss as JObject).Add("fullPath", filepath);
                }
                // JObject.Add throws when fullPath already exists or when the first item is not an
                // object; either way the catch returns the original selector.
                return ja.ToString();
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                return oldselecor;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowWaiting()
        {
            // Blocks the calling thread until the waiting window is closed.
            WaitingWnd waitingWnd = new WaitingWnd();
            waitingWnd.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ParseCV(string filepath)
        {
            // Shows the picker for the image at the given path.
            screenCapturePicker.ShowElementPicker(filepath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FindAllTree(string selector)
        {
            // Looks up the element to prove the selector resolves, then returns the page's element
            // tree for ie and chrome selectors as {"type","tree"} JSON text.
            JMessage j = new JMessage();
            string firstSelector = string.Empty;
            // The remaining selector is passed by reference and rewritten. firstSelector receives
            // its type, and the checks below compare it in lower case.
            GuiElement.ParseSelector(ref selector, out firstSelector);
            JObject jo = new JObject();
            string tree = string.Empty;
            try
            {
                // A failed lookup is answered by the catch below as a JSON reply.
                var element = GuiElement.FromSelector(selector, firstSelector, false, "");
                // Only the ie and chrome branches fill tree. Every other type, including uia2,
                // java and webdriver, ends with tree empty and reaches the empty-tree error below.
                if (firstSelector.ToLower() == "uia2" || firstSelector.ToLower() == "java")
                {
                    jo.Add("type", "uia2");
                }
                else if (firstSelector.ToLower() == "chrome" || firstSelector.ToLower() == "ie" || firstSelector.ToLower() == "webdriver")
                {
                    if (firstSelector.ToLower() == "ie")
                    {
                        tree = BrowserElementNode.RunPageScript();
                    }
                    else if (firstSelector.ToLower() == "chrome")
                    {
                        // Uses the controller left by an earlier browser call. With none, the call
                        // throws and the catch answers with ElementTreeIsEmpty.
                        tree = browserController.GetDocument();
                    }
                    jo.Add("type", "html");
                }
                if (!string.IsNullOrEmpty(tree))
                {
                    jo.Add("tree", tree);
                    j.info = jo.ToString();
                }
                else
                {
                    // Thrown inside the try, so the catch below replaces it with a new exception
                    // of the same message type that wraps it.
                    throw new RPAException(eErrorMessageType.ElementTreeIsEmpty, eComponentType.TraverseElementTree);
                }
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementTreeIsEmpty, eComponentType.TraverseElementTree, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        #endregion

        #region Application Unique

        /// <summary>
        /// 截图
        /// </summary>
        /// <param name="savePath"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string OperationScreenshot(string savePath)
        {
            // Takes a selector from GuiElement.Inspector and saves that element's screenshot to
            // savePath through ElementScreenshot.
            JMessage j = new JMessage();
            string type = string.Empty;
            string selector = GuiElement.Inspector();
            GuiElement.ParseSelector(ref selector, out type);

            try
            {
                // An empty path and an existing file are both refused, so this method never
                // overwrites a file.
                if (!string.IsNullOrEmpty(savePath))
                {
                    if (!File.Exists(savePath))
                    {
                        // ElementScreenshot's reply, success or failure, is this method's reply.
                        return ElementScreenshot(selector, savePath);
                    }
                    else
                    {
                        var rpa = new RPAException(eErrorMessageType.SavePathExit, eComponentType.DebuggerGui);
                        return RPAExceptionErroMessage(rpa);
                    }
                }
                else
                {
                    var rpa = new RPAException(eErrorMessageType.SavePathIsNull, eComponentType.DebuggerGui);
                    return RPAExceptionErroMessage(rpa);
                }
            }
            catch (Exception ex)
            {
                var rpa = new RPAException(eErrorMessageType.FailedTakeScreenshot, eComponentType.DebuggerGui, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        /// <summary>
        /// 高亮元素
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Highlighting(GuiElement element)
        {
            // Flashes the overlay over the element's region three times and replies "ok"
            // afterwards. The call blocks for about 1.5 s: three 300 ms showings with two 300 ms
            // gaps.
            JMessage j = new JMessage();
            if (element != null)
            {
                try
                {
                    // Region kind 3 is the one ElementScreenshot uses and GetRegion's default.
                    GuiElement.Highlighting(element.GetRegion(3));
                    // Half opacity and topmost so the marked area shows over other windows without
                    // hiding them.
                    GuiElement.overlayForm.Opacity = 0.5D;
                    GuiElement.overlayForm.TopMost = true;
                    for (int i = 0; i < 3; i++)
                    {
                        if (i != 0)
                        {
                            Thread.Sleep(300);
                        }
                        GuiElement.overlayForm.Show();
                        Thread.Sleep(300);
                        GuiElement.overlayForm.Hide();
                    }
                    // Resetting the highlight to an empty rectangle and clearing TopMost leave the
                    // shared overlay ready for the next capture.
                    GuiElement.Highlighting(new Rectangle());
                    GuiElement.overlayForm.TopMost = false;
                    GuiElement.overlayForm.Hide();
                    // Ends the browser connection that a web element lookup may have opened.
                    BrowserAutomationClient.StopConnection();
                    j.info = "ok";
                }
                catch (RPAException rpa)
                {
                    rpa.ComponentType = eComponentType.FindSpecifiedElement;
                    j.status = 0;
                    j.message = rpa.ErrorMessage;
                    return RPAExceptionErroMessage(rpa);
                }
            }
            else
            {
                RPAException rpa = new RPAException(eErrorMessageType.SelectorIsNullError, eComponentType.FindSpecifiedElement);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }


        /// <summary>
        /// Rectangle高亮
        /// </summary>
        /// <param name="rec"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Highlighting(Rectangle rec)
        {
            // Same three-flash sequence as the element overload, for a rectangle given in screen
            // coordinates. IsElementExist uses it for rectangles reported by the Java side.
            JMessage j = new JMessage();
            // Rectangle.Empty means all four fields are zero. Such input is refused with the same
            // error as a null element.
            if (rec != Rectangle.Empty)
            {
                try
                {
                    GuiElement.Highlighting(rec);
                    GuiElement.overlayForm.Opacity = 0.5D;
                    GuiElement.overlayForm.TopMost = true;
                    for (int i = 0; i < 3; i++)
                    {
                        if (i != 0)
                        {
                            Thread.Sleep(300);
                        }
                        GuiElement.overlayForm.Show();
                        Thread.Sleep(300);
                        GuiElement.overlayForm.Hide();
                    }
                    GuiElement.Highlighting(new Rectangle());
                    GuiElement.overlayForm.TopMost = false;
                    GuiElement.overlayForm.Hide();
                    BrowserAutomationClient.StopConnection();
                    j.info = "ok";
                }
                catch (RPAException rpa)
                {
                    rpa.ComponentType = eComponentType.FindSpecifiedElement;
                    j.status = 0;
                    j.message = rpa.ErrorMessage;
                    return RPAExceptionErroMessage(rpa);
                }
            }
            else
            {
                RPAException rpa = new RPAException(eErrorMessageType.SelectorIsNullError, eComponentType.FindSpecifiedElement);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        /// <summary>
        /// 通过selector执行js代码
        /// </summary>
        /// <param name="selector"></param>
        /// <param name="scriptCode"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ElementExecutejs(string selector, string scriptCode, string @params = null)
        {
            // Resolves the element, then runs the script through a new controller for its browser
            // type. The new controller replaces the shared one used by the other browser methods.
            JMessage j = new JMessage();
            try
            {
                string type = string.Empty;
                GuiElement.ParseSelector(ref selector, out type);
                // For ie, the stored HTML document is cleared before the lookup.
                if (type.ToLower() == "ie")
                {
                    BrowserElementNode.LastHtmlDocument = null;
                }
                var element = GuiElement.FromSelector(selector, type, false, "");
                // A lookup that returns null becomes ElementNotFound, tagged with the script
                // component in the catch.
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }
                // Only chrome and ie get a controller. Other types leave it null, so ExecuteScript
                // throws and the general catch answers with the ExecuteScript error.
                switch (type.ToLower())
                {
                    case "chrome":
                        browserController = new BrowserController(BrowserType.Chrome);
                        break;
                    case "ie":
                        browserController = new BrowserController(BrowserType.IE);
                        break;
                    default:
                        browserController = null;
                        break;
                }

                // The script's result text becomes info; parameters are passed on unchanged and
                // may be null.
                j.info = browserController.ExecuteScript(scriptCode, @params);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebScriptiframe;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                string rererr = RPAExceptionErroMessage(rpa);
                return rererr;
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ExecuteScript, eComponentType.WebScriptiframe, ex);
                string rererr = RPAExceptionErroMessage(rpa);
                return rererr;
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        /// <summary>  
        /// 判断页面是否加载完成 
        /// </summary>  
        /// <returns></returns>  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string IsLoaded()
        {
            // Asks the current controller whether the page has finished loading and replies "ok"
            // or "no". With no controller yet, the call throws and the general catch answers with
            // the IsLoaded error.
            JMessage j = new JMessage();
            try
            {
                j.info = (browserController.IsPageLoaded()) ? "ok" : "no";
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebCheckPageIsComplete;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.IsLoaded, eComponentType.WebCheckPageIsComplete, ex);
                return RPAExceptionErroMessage(rpa);
            }
            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTabDetail(string value = null)
        {
            // Returns the controller's tab details for the given value, which may be null.
            JMessage j = new JMessage();
            try
            {
                j.info = browserController.GetTabDetails(value);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.GetActiveTab;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedGetActiveTab, eComponentType.GetActiveTab, ex);
                return RPAExceptionErroMessage(rpa);
            }
            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDocument()
        {
            // Returns the current page's document from the shared controller.
            JMessage j = new JMessage();
            try
            {
                j.info = browserController.GetDocument();
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.TraverseElementTree;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementTreeIsEmpty, eComponentType.TraverseElementTree, ex);
                return RPAExceptionErroMessage(rpa);
            }
            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Scroll(string value)
        {
            // Scrolls the current page by the controller's rule for value and replies with a fixed
            // success message.
            JMessage j = new JMessage();
            try
            {
                browserController.ScrollTo(value);
                j.message = "滚动行为执行成功";
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.SetTheScrollbarPosition;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SetTheScrollbarPosition, eComponentType.SetTheScrollbarPosition, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetScroll()
        {
            // Returns the current page's scroll position as given by the controller.
            JMessage j = new JMessage();
            try
            {
                j.info = browserController.GetScrollPosition();
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.GetsTheScrollbarPosition;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetTheScrollbarPosition, eComponentType.GetsTheScrollbarPosition, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Stop()
        {
            // Tells the current page to stop loading and replies with a fixed message.
            JMessage j = new JMessage();
            try
            {
                browserController.StopLoading();
                j.message = "执行停止加载文档";
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ExecuteStopLoadingDocument;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ExecuteStopLoadingDocument, eComponentType.GetActiveTab, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Wait(int timeout = 10000)
        {
            // Waits up to timeout milliseconds, 10 s by default, for the page to load.
            JMessage j = new JMessage();
            try
            {
                if (browserController.WaitForLoad(timeout))
                {
                    j.message = "执行停止加载文档";
                }
                else
                {
                    // A timed-out wait is raised as an RPAException, so the catch below tags it
                    // with the wait component and replies with its text.
                    throw new RPAException(eErrorMessageType.WaitingForPageLoadTimeout);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WaitTheDocumentLoad;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.WaitingForPageLoadTimeout, eComponentType.WaitTheDocumentLoad, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ScrollIntoViewIfNeeded(string selector)
        {
            // Only checks that the element can be found. No scroll call is made here, and a
            // resolving element gives a success reply with no info.
            JMessage j = new JMessage();
            try
            {
                string type = string.Empty;
                GuiElement.ParseSelector(ref selector, out type);
                if (type.ToLower() == "chrome")
                {
                    var element = GuiElement.FromSelector(selector, type, false, "");
                    if (element == null)
                    {
                        throw new RPAException(eErrorMessageType.ElementNotFound);
                    }
                }
                else if (type.ToLower() == "ie")
                {
                    // For ie, gbMove is set to true before the lookup; it is not reset afterwards.
                    GobalWebBrowser.gbMove = true;
                    var element = GuiElement.FromSelector(selector, type, false, "");
                    if (element == null)
                    {
                        throw new RPAException(eErrorMessageType.ElementNotFound);
                    }
                }
                else
                {
                    // Types other than chrome and ie are refused with NotSupportedBrowser.
                    throw new RPAException(eErrorMessageType.NotSupportedBrowser);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementScrollToVisible;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.DefaultErrroMessage, eComponentType.ElementScrollToVisible, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetAttribute(string selector, string name, string value = null)
        {
            // Writes an attribute on a chrome or ie element; a null value is passed through as is.
            JMessage j = new JMessage();
            try
            {
                string type = string.Empty;
                GuiElement.ParseSelector(ref selector, out type);
                if (type.ToLower() == "chrome")
                {
                    var element = GuiElement.FromSelector(selector, type, false, "");
                    if (element == null)
                    {
                        throw new RPAException(eErrorMessageType.ElementNotFound);
                    }

                    // Chrome, as IE, writes the attribute on the found element.
                    element.SetAttribute(name, value);
                }
                else if (type.ToLower() == "ie")
                {
                    var element = GuiElement.FromSelector(selector, type, false, "");
                    if (element == null)
                    {
                        throw new RPAException(eErrorMessageType.ElementNotFound);
                    }
                    element.SetAttribute(name, value);
                }
                else
                {
                    throw new RPAException(eErrorMessageType.NotSupportedBrowser);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementSetAttribute;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SetAttributeFailed, eComponentType.ElementSetAttribute, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAttribute(string selector, string name)
        {
            // Reads an attribute from a chrome or ie element and returns its value as info.
            JMessage j = new JMessage();
            string type = string.Empty;
            try
            {
                GuiElement.ParseSelector(ref selector, out type);
                if (type.ToLower() == "chrome")
                {
                    var element = GuiElement.FromSelector(selector, type, false, "");
                    if (element == null)
                    {
                        throw new RPAException(eErrorMessageType.ElementNotFound);
                    }

                    j.info = UiNode.GetElementName(name);
                }
                else if (type.ToLower() == "ie")
                {
                    var element = GuiElement.FromSelector(selector, type, false, "");
                    if (element == null)
                    {
                        throw new RPAException(eErrorMessageType.ElementNotFound);
                    }

                    j.info = element.GetAttribute(name);
                }
                else
                {
                    throw new RPAException(eErrorMessageType.NotSupportedBrowser);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementGetAttribute;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetAttributeFailed, eComponentType.ElementGetAttribute, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Screenshot(int x = 0, int y = 0, int width = 0, int height = 0, string savePath = "")
        {
            // Saves the given screen rectangle to savePath. With all defaults the rectangle is 0
            // by 0 at the origin, and it is passed on as is.
            JMessage j = new JMessage();
            try
            {
                UiNode.SaveRegionImage(new Rectangle(x, y, width, height), savePath);
                j.status = 1;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.FullScreenshot;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedTakeScreenshot, eComponentType.FullScreenshot, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ElementScreenshot(string selector, string savePath = "")
        {
            // Saves a screenshot of the element's region to savePath; Java selectors are handled
            // by the Java side.
            JMessage j = new JMessage();
            string type = string.Empty;
            try
            {
                GuiElement.ParseSelector(ref selector, out type);
                if (type.ToLower() == "java")
                {
                    JavaMessage message = new JavaMessage();
                    message.action = "ElementScreenshot";
                    message.selector = selector;
                    message.snapFilepath = savePath;
                    allDone.Reset();
                    // The path is sent as snapFilepath, so the Java process writes the file
                    // itself.
                    this.pipeclient.PushMessage(message);
                    //超时10s
                    if (WaitJavaReply())
                    {
                        return msgRet;
                    }
                    else
                    {
                        RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.ElementScreenshot);
                        return RPAExceptionErroMessage(rpa);
                    }
                }

                var element = GuiElement.FromSelector(selector, type, false, "");
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                // Region kind 3, the same kind used for highlighting.
                var rect = element.GetRegion(3);
                element.Screenshot(rect, savePath);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementScreenshot;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                string rrr = RPAExceptionErroMessage(rpa);
                return rrr;
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ElementScreenshot, ex);
                string rrr = RPAExceptionErroMessage(rpa);
                return rrr;
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WebBrowserScreenshot(string savePath = "")
        {
            // Saves a screenshot of the current browser page through the shared controller.
            JMessage j = new JMessage();
            try
            {
                // Checked before the controller is touched, so an empty path fails even when no
                // browser is attached.
                if (string.IsNullOrEmpty(savePath))
                {
                    throw new RPAException(eErrorMessageType.SavePathIsEmpty);
                }
                browserController.Screenshot(savePath);

                j.status = 1;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebScreenshot;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedTakeScreenshot, eComponentType.WebScreenshot, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Minimized()
        {
            // Minimises the attached browser window. With no controller, the reply has status 0
            // and no message.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    browserController.Minimized();
                }
                else
                {
                    j.status = 0;
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WindowsMinimized;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedToMinimizeWindow, eComponentType.WindowsMinimized, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Maximized()
        {
            // Maximises the attached browser window. With no controller nothing is done and the
            // reply carries no error.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    browserController.Maximize();
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WindowsMaximized;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedMaximizeWindow, eComponentType.WindowsMaximized, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Download(string selector, string saveFile = "", string fileName = "", int timeout = 10000)
        {
            // Resolves a chrome element, attaches a controller to the tab of the selector's page
            // and saves a download into saveFile, which must be an existing directory.
            JMessage j = new JMessage();
            try
            {
                string type = string.Empty;
                GuiElement.ParseSelector(ref selector, out type);
                // Any type other than chrome is answered with ElementNotFound.
                if (type.ToLower() == "chrome")
                {
                    var element = GuiElement.FromSelector(selector, type, false, "");

                    if (!string.IsNullOrEmpty(saveFile) && Directory.Exists(saveFile))
                    {
                        browserController = new BrowserController(BrowserType.Chrome);
                        var jsonArry = JArray.Parse(selector);
                        var title = jsonArry[0].Value<string>("title");
                        var pageUrl = jsonArry[0].Value<string>("Url");
                        // Acquire replaces browserController again, with one attached by the Url
                        // value from the first selector item. DownloadFile below runs on that
                        // controller.
                        var fristText = Acquire(pageUrl, 0, "Url", 1, "chrome");

                        // info receives whatever DownloadFile returns for the directory, file name
                        // and timeout.
                        j.info = browserController.DownloadFile(saveFile, fileName, timeout);
                    }
                    else
                    {
                        throw new RPAException(eErrorMessageType.SavePathIsEmpty);
                    }
                }
                else
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebFileDataCapture;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.DownloadFailed, eComponentType.WebFileDataCapture, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            // Downloads the address through the shared controller and returns the saved file's
            // path as info.
            JMessage j = new JMessage();
            try
            {
                string savefile = browserController.DownloadFromUrl(downLoadUrl, saveFile, timeout);

                j.info = savefile;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebUrlDataCapture;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.DownloadFailed, eComponentType.WebUrlDataCapture, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RemoveCookie(string name)
        {
            // Removes the named cookie for the current page's URL. With no controller the reply is
            // FailedGetActiveTab.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    // The URL is read first so the cookie change applies to the page shown at the
                    // time of the call.
                    string url = browserController.GetUrl();

                    browserController.RemoveCookie(url, name);
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebRemoveCookies;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.RemoveCookiesFailed, eComponentType.WebRemoveCookies, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetCookie(string value)
        {
            // Sets a cookie, as given by value, for the current page's URL.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    string url = browserController.GetUrl();

                    browserController.SetCookie(url, value);
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebSetCookies;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SetCookiesFail, eComponentType.WebSetCookies, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCookie(string name)
        {
            // Returns the named cookie for the current page's URL.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    string url = browserController.GetUrl();

                    j.info = browserController.GetCookies(url, name);
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebFetchCookie;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetCookieFailed, eComponentType.WebFetchCookie, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCookies()
        {
            // Returns the current page's cookies by domain; a null second argument is passed for
            // the name.
            JMessage j = new JMessage();

            try
            {
                if (browserController != null)
                {
                    string url = browserController.GetUrl();
                    j.info = browserController.GetCookiesByDomain(url, null);
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebGetCookies;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetCookieFailed, eComponentType.WebGetCookies, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GoForward()
        {
            // Moves the attached page one step forward in its history.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    browserController.GoForward();
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebForward;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.WebForward, eComponentType.WebForward, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GoBack()
        {
            // Moves the attached page one step back in its history.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    browserController.GoBack();
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebBackward;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ExecuteStopLoadingDocument, eComponentType.WebBackward, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Url()
        {
            // Returns the attached page's address as info.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    j.info = browserController.GetUrl();
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebAddress;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.WebAddress, eComponentType.WebAddress, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Title()
        {
            // Returns the attached page's title as info.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    j.info = browserController.GetTitle();
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebGetTitle;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.WebGetTitle, eComponentType.WebGetTitle, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CloseAll()
        {
            // Status is set to 1 first; a failure in either call below returns an error reply
            // instead.
            JMessage j = new JMessage();
            try
            {
                j.status = 1;
                // With no controller, this throws and the general catch answers with
                // AllWebpagesAreClosed.
                browserController.CloseAll();
                // Ends the automation connection after the pages are closed.
                BrowserAutomationClient.StopConnection();
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.AllWebpagesAreClosed;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.AllWebpagesAreClosed, eComponentType.AllWebpagesAreClosed, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Close()
        {
            // Closes the attached browser window.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    browserController.CloseWindow();
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.OltTheWebpageIsClosed;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.AllWebpagesAreClosed, eComponentType.OltTheWebpageIsClosed, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReLoad()
        {
            // Reloads the attached page.
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    browserController.Reload();
                    j.status = 1;
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebpageRefreshed;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.WebpageRefreshed, eComponentType.WebpageRefreshed, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Create(string url = null, string browserType = "chrome", int timeout = 1000)
        {
            // Opens a browser at url and makes its controller the shared one for later calls.
            JMessage j = new JMessage();
            try
            {
                // The controller is always built for Chrome; the browserType text is only passed
                // to OpenBrowser.
                browserController = new BrowserController(BrowserType.Chrome);
                // Waits up to timeout milliseconds, 1 s by default, as handled by OpenBrowser. Its
                // result text becomes info.
                string results = browserController.OpenBrowser(url, browserType, timeout);

                j.info = results.ToString();
                j.status = 1;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.OpenTheWebpage;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.OpenNewTaskFailed, eComponentType.OpenTheWebpage, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Acquire(string value, int isActive, string mode = "title", int index = 1, string browserType = "chrome")
        {
            // Attaches to an open browser tab and makes that controller the shared one. mode names
            // the field matched against value, such as "title" or "Url", and index picks among the
            // matches.
            JMessage j = new JMessage();
            try
            {
                // The new controller replaces the old one before AcquireBrowser runs, so even when
                // attaching fails the shared controller is this fresh one.
                browserController = new BrowserController(BrowserType.Chrome);
                // Only 1 means activate; 0 and any other value mean false.
                bool isActiveBool = (isActive == 1) ? true : false;
                string results = browserController.AcquireBrowser(value, mode, index, browserType, isActiveBool);

                j.info = results.ToString();
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebpageStealsFocus;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedGetActiveTab, eComponentType.WebpageStealsFocus, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Navigate(string url, int timeout = 1000)
        {
            JMessage j = new JMessage();
            try
            {
                if (browserController != null)
                {
                    if (!string.IsNullOrEmpty(url))
                    {
                        browserController.NavigateTo(url, timeout);
                    }
                    else
                    {
                        throw new RPAException(eErrorMessageType.TheWebsiteAddressIsEmpty);
                    }
                }
                else
                {
                    throw new RPAException(eErrorMessageType.FailedGetActiveTab);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebOpenURL;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.OpenTheWebsiteFailed, eComponentType.WebOpenURL, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Executejs(string title, string url, string scriptCode, string @params = null, string webType = "chrome")
        {
            // Runs a page script in chrome or ie and returns its result text. Any other webType
            // takes neither branch and replies with no info.
            JMessage j = new JMessage();
            try
            {
                if (webType.ToLower() == "chrome")
                {
                    if (!string.IsNullOrEmpty(scriptCode))
                    {
                        // The tab is found by title when url is empty and by Url otherwise.
                        // Acquire's own reply is not inspected here; ExecuteJavaScript then runs
                        // on the controller Acquire set.
                        if (string.IsNullOrEmpty(url))
                        {
                            Acquire(title, 0, "title", 1, "chrome");
                        }
                        else
                        {
                            Acquire(url, 0, "Url", 1, "chrome");
                        }

                        var results = browserController.ExecuteJavaScript(title, url, scriptCode, @params);
                        j.status = 1;
                        j.info = results.ToString();
                    }
                    else
                    {
                        throw new RPAException(eErrorMessageType.JavaScriptCodeIsEmpty);
                    }
                }
                else if (webType.ToLower() == "ie")
                {
                    if (!string.IsNullOrEmpty(scriptCode))
                    {
                        // IE goes through BrowserElementNode directly and leaves the shared
                        // controller unchanged.
                        var results = BrowserElementNode.RunJavaScript(title, url, scriptCode, @params);

                        j.status = 1;
                        j.info = results.ToString();
                    }
                    else
                    {
                        throw new RPAException(eErrorMessageType.JavaScriptCodeIsEmpty);
                    }
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.WebScriptPage;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ExecuteScript, eComponentType.WebScriptPage, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MouseHover(string selector, int offsetX, int offsetY, int cursorPos = 0, int timeout = 10000, string cvExecutionServiceURL = "")
        {
            // Moves the mouse over an element with offsets and a cursor position. Java selectors
            // are handled by the Java process.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "MouseHover";
                message.selector = selector;
                message.offsetX = offsetX;
                message.offsetY = offsetY;
                message.cursorPos = cursorPos;
                allDone.Reset();
                // The Java request carries offsets and cursorPos but not the timeout or CV service
                // address.
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.FindElementMouseMove);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                // gbMove is set to true before every local hover lookup and is not reset
                // afterwards.
                GobalWebBrowser.gbMove = true;
                // Lookup failures are reported as ElementNotFound; failures during the hover
                // itself, in the next block, as SimulationMouseHoverFailed. The two try blocks
                // keep the cause apart.
                element = GuiElement.FromSelector(selector, firstSelector, false, cvExecutionServiceURL);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.FindElementMouseMove;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.FindElementMouseMove, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }
                UiElementHoverParams uiElementHoverParams = new UiElementHoverParams();
                uiElementHoverParams.offsetX = offsetX;
                uiElementHoverParams.offsetY = offsetY;
                uiElementHoverParams.cursorPos = cursorPos;

                element.MouseHover(uiElementHoverParams);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.FindElementMouseMove;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SimulationMouseHoverFailed, eComponentType.FindElementMouseMove, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MouseMove(string json)
        {
            // Moves the mouse to a point from {positiontype, x, y} JSON, the shape CapturePosition
            // returns in info.
            JMessage j = new JMessage();
            j.status = 1;
            PositionData jobj = null;

            try
            {
                try
                {
                    // A body that cannot be deserialised answers with SelectorIsNullError for the
                    // MouseMove component.
                    jobj = JsonHelper.JsonDesByNewtonJson<PositionData>(json);
                }
                catch (Exception ex)
                {
                    RPAException rpaEx = new RPAException(eErrorMessageType.SelectorIsNullError, eComponentType.MouseMove, ex);
                    return RPAExceptionErroMessage(rpaEx);
                }

                // positiontype 0 is a screen point. Any other value is an offset from the
                // foreground window's top-left corner.
                if (jobj.positiontype == 0)
                {
                    Mouse.Position = new Point(jobj.x, jobj.y);
                }
                else
                {
                    IntPtr foregroudWindow = UiCommon.GetForegroundWindow();
                    AutomationElement fff = UIAAutomation.FromHandle(foregroudWindow);
                    Rectangle rrr = Rectangle.Empty;
                    if (fff != null)
                    {
                        rrr = fff.BoundingRectangle;
                    }
                    else
                    {
                        // No automation element for the foreground window means no origin to add,
                        // so the move is refused.
                        throw new RPAException(eErrorMessageType.ActiveWindowNotFound);
                    }
                    // Example: a window at (200,100) with x 30 and y 40 puts the mouse at
                    // (230,140).
                    int xxx = rrr.X + jobj.x;
                    int yyy = rrr.Y + jobj.y;

                    Mouse.Position = new Point(xxx, yyy);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.MouseMove;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                // Other failures, including a JSON body of "null", are logged and answered with
                // status 0 and no message.
                NLogger.Default.Error(ex);
                j.status = 0;
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MouseDrag(string json)
        {
            // Drags from start to end with optional modifier keys held, taking {positiontype,
            // startx, starty, endx, endy, keys, mousetype} JSON.
            JMessage j = new JMessage();
            j.status = 1;
            DragData jobj = null;

            try
            {
                try
                {
                    jobj = JsonHelper.JsonDesByNewtonJson<DragData>(json);
                }
                catch (Exception ex)
                {
                    RPAException rpaEx = new RPAException(eErrorMessageType.SelectorIsNullError, eComponentType.MouseDrag, ex);
                    return RPAExceptionErroMessage(rpaEx);
                }

                Point startpoint;
                Point endpoint;
                // Same coordinate rule as MouseMove: 0 means screen points; any other value means
                // offsets from the foreground window, both added to its origin.
                if (jobj.positiontype == 0)
                {
                    startpoint = new Point(jobj.startx, jobj.starty);
                    endpoint = new Point(jobj.endx, jobj.endy);
                }
                else
                {
                    IntPtr foregroudWindow = UiCommon.GetForegroundWindow();
                    AutomationElement fff = UIAAutomation.FromHandle(foregroudWindow);
                    Rectangle rrr = Rectangle.Empty;
                    if (fff != null)
                    {
                        rrr = fff.BoundingRectangle;
                    }
                    else
                    {
                        throw new RPAException(eErrorMessageType.ActiveWindowNotFound);
                    }
                    startpoint = new Point(jobj.startx + rrr.X, jobj.starty + rrr.Y);
                    endpoint = new Point(jobj.endx + rrr.X, jobj.endy + rrr.Y);
                }
                string[] keys = jobj.keys;
                // Keys are matched without regard to case and pressed in list order; names other
                // than alt, ctrl, shift and win are ignored. A name listed twice is pressed twice.
                if (keys != null && keys.Length > 0)
                {
                    foreach (string key in keys)
                    {
                        if (key.ToLower() == "alt")
                        {
                            Keyboard.Press(VirtualKeyShort.ALT);
                        }
                        else if (key.ToLower() == "ctrl")
                        {
                            Keyboard.Press(VirtualKeyShort.CONTROL);
                        }
                        else if (key.ToLower() == "shift")
                        {
                            Keyboard.Press(VirtualKeyShort.SHIFT);
                        }
                        else if (key.ToLower() == "win")
                        {
                            Keyboard.Press(VirtualKeyShort.LWIN);
                        }
                    }
                }
                MouseButton mouseButton = MouseButton.Left;

                // 0 is left, 1 right, 2 middle; any other value keeps the left button set above.
                switch (jobj.mousetype)
                {
                    case 0:
                        mouseButton = MouseButton.Left;
                        break;
                    case 1:
                        mouseButton = MouseButton.Right;
                        break;
                    case 2:
                        mouseButton = MouseButton.Middle;
                        break;
                }
                // Runs with every listed modifier still held down.
                Mouse.Drag(startpoint, endpoint, mouseButton);
                // Releases follow the same list and order as the presses, so each press has a
                // matching release.
                if (keys != null && keys.Length > 0)
                {
                    foreach (string key in keys)
                    {
                        if (key.ToLower() == "alt")
                        {
                            Keyboard.Release(VirtualKeyShort.ALT);
                        }
                        else if (key.ToLower() == "ctrl")
                        {
                            Keyboard.Release(VirtualKeyShort.CONTROL);
                        }
                        else if (key.ToLower() == "shift")
                        {
                            Keyboard.Release(VirtualKeyShort.SHIFT);
                        }
                        else if (key.ToLower() == "win")
                        {
                            Keyboard.Release(VirtualKeyShort.LWIN);
                        }
                    }
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.MouseDrag;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                j.status = 0;
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }


        /// <summary>
        /// Names for click kinds in order. MouseClick itself reads the click from a clickType and
        /// keyType pair rather than from this enum.
        /// </summary>
        public enum CLICKTYPE
        {
            LEFT_CLICK,
            LEFT_DOUBLECLICK,
            RIGHT_CLICK,
            RIGHT_DOUBLECLICK,
            CONTER_CLICK,
            CONTER_DOUBLECLICK
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MouseClick(string selector, int clickType = 0, int offsetX = 0, int offsetY = 0, int issimulate = 0, int cursorPos = 0, int keyType = 0, int timeout = 10000, string cvExecutionServiceURL = "")
        {
            // Clicks an element: clickType picks the button (0 left, 1 right, 2 middle) and
            // keyType picks single (0) or double (1). Java selectors are handled by the Java
            // process.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "MouseClick";
                message.selector = selector;
                message.clickType = clickType;
                message.offsetX = offsetX;
                message.offsetY = offsetY;
                message.issimulate = issimulate;
                message.cursorPos = cursorPos;
                message.keyType = keyType;
                allDone.Reset();
                // The Java request carries every click setting; the timeout and CV address stay
                // local.
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.MouseClick, (Exception)null);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                // Any non-zero issimulate sets gbMove to true before the lookup; it is not reset
                // afterwards.
                if (issimulate != 0)
                {
                    GobalWebBrowser.gbMove = true;
                }
                element = GuiElement.FromSelector(selector, firstSelector, false, cvExecutionServiceURL);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.MouseClick;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.MouseClick, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound, eComponentType.MouseClick);
                }
                UiElementClickParams uiElementClickParams = new UiElementClickParams();
                // issimulate is also passed on as the operate type of the click.
                uiElementClickParams.operateType = issimulate;
                uiElementClickParams.cursorPos = cursorPos;
                // Example: keyType 1 with clickType 1 is a right double click. Pairs outside 0..1
                // and 0..2 match no branch, perform nothing and still reply with success.
                if (keyType == 0 && clickType == 0)
                {
                    element.MouseClick(offsetX, offsetY, uiElementClickParams);
                }
                else if (keyType == 0 && clickType == 1)
                {
                    element.MouseRightClick(offsetX, offsetY, uiElementClickParams);
                }
                else if (keyType == 0 && clickType == 2)
                {
                    element.MouseConterClick(offsetX, offsetY, uiElementClickParams);
                }
                else if (keyType == 1 && clickType == 0)
                {
                    element.MouseDoubleClick(offsetX, offsetY, uiElementClickParams);
                }
                else if (keyType == 1 && clickType == 1)
                {
                    element.MouseRightDoubleClick(offsetX, offsetY, uiElementClickParams);
                }
                else if (keyType == 1 && clickType == 2)
                {
                    element.MouseConterDoubleClick(offsetX, offsetY, uiElementClickParams);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.MouseClick;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SimulationMouseClickFailed, eComponentType.MouseClick, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetText(string selector, string txt, int isReplace = 0, int isSimulate = 0, int timeout = 10000, string cvExecutionServiceURL = "")
        {
            // Types txt into an element. isReplace is passed on as given; isSimulate chooses
            // simulated typing only when it is 1.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "SetText";
                message.selector = selector;
                message.text = txt;
                message.isReplace = isReplace;
                message.issimulate = isSimulate;
                allDone.Reset();
                // The Java request carries text, isReplace and issimulate.
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.InsertText);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, cvExecutionServiceURL);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.InsertText;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.InsertText, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                // Only 1 turns simulation on; 2 or any other non-zero value turns it off.
                bool testIsEmulate = isSimulate == 1 ? true : false;
                element.SetText(txt, isReplace, testIsEmulate);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.InsertText;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SetTextFailed, eComponentType.InsertText, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string StringToUniCode(string s)
        {
            // Encodes the reply as UTF-8 and decodes it again; every reply built in this class
            // passes through here before it is returned.
            byte[] array = Encoding.UTF8.GetBytes(s);
            return Encoding.UTF8.GetString(array);
        }


        #endregion

        #region Utilities

        /// <summary>
        /// The RDP client from the latest RDPLock call; each call replaces it.
        /// </summary>
        RDP rdp;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RPAExceptionErroMessage(RPAException e)
        {
            // Every error reply has the same shape: status 0 and the exception's ErrorMessage,
            // which is read after the caller has set the component. A JMessage built by the caller
            // is not part of it.
            var json = JsonHelper.JsonByNewtonJson(new JMessage()
            {
                status = 0,
                message = e.ErrorMessage,
            });
            return StringToUniCode(json);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetButtonEnable(string selector, int timeout = 10000)
        {
            // Replies "ok" when the element is enabled for clicking and "no" otherwise.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetButtonEnable";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.OnOrNotEnable);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.OnOrNotEnable;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.OnOrNotEnable, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                // The text is lower-cased first, so "True" and "TRUE" both count as enabled; any
                // other text gives "no".
                var isenable = element.GetEnableClick().ToLower();
                j.info = isenable == "true" ? "ok" : "no";
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.OnOrNotEnable;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetElementEnableStatus, eComponentType.OnOrNotEnable, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetText(string selector, int timeout = 10000)
        {
            // Returns the element's text as info. Java selectors are answered by the Java process.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetText";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.ElementGetText);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementGetText;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ElementGetText, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                string text = element.GetText();
                j.info = text;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementGetText;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetTextFailed, eComponentType.ElementGetText, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCVText(string selector, string cvserver, int timeout = 10000, string cvExecutionServiceURL = "")
        {
            // Reads text from an image element through the CV server. Only "image" selectors are
            // accepted; others get NotImage before any lookup.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            JMessage j = new JMessage();
            j.status = 1;
            if (firstSelector.ToLower() != "image")
            {
                RPAException rpaEx = new RPAException(eErrorMessageType.NotImage, eComponentType.ImageGetText);
                return RPAExceptionErroMessage(rpaEx);
            }
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, cvExecutionServiceURL);
            }
            catch (Exception ex)
            {
                RPAException rpaEx = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ImageGetText, ex);
                return RPAExceptionErroMessage(rpaEx);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }
                // Only an image node can be read. When the native element is some other type, the
                // reply has status 1 and no info.
                ImageNode imageNode = element.NativeElement as ImageNode;
                if (imageNode != null)
                {
                    // cvserver is the recognition server used for the text; cvExecutionServiceURL
                    // was only used for the lookup.
                    var text = imageNode.GetText(cvserver);
                    j.info = text;
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ImageGetText;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetTextFailed, eComponentType.ImageGetText, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetElementSelect(string selector, int selectType, int timeout = 10000)
        {
            // Returns the element's current selection, as chosen by selectType.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetElementSelect";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.DropdownSelected);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.DropdownSelected;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.DropdownSelected, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                string elementSelect = element.GetElementSelect(selectType);
                j.info = elementSelect;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.DropdownSelected;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.DropdownSelected, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetElementCheck(string selector, int timeout = 10000)
        {
            // Replies "ok" when the radio button or checkbox is checked and "no" otherwise; the
            // text is compared after lower-casing.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetElementCheck";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.RadioCheckboxGet);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.RadioCheckboxGet;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.RadioCheckboxGet, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                string ischeck = element.GetElementCheck().ToLower();
                j.info = ischeck == "true" ? "ok" : "no";
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.RadioCheckboxGet;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementStatus, eComponentType.RadioCheckboxGet, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetElementSelect(string selector, int selectType, string setValue, bool isMultiple = false, int timeout = 10000)
        {
            // Selects setValue in a dropdown. isMultiple chooses the multi-select call for local
            // elements.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "SetElementSelect";
                message.selector = selector;
                message.selectType = selectType;
                message.setvalue = setValue;
                allDone.Reset();
                // The Java request carries selectType and setValue; isMultiple is not part of it.
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.DropdownSelection);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.DropdownSelection;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.DropdownSelection, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                if (!isMultiple)
                {
                    element.SetElementSelect(selectType, setValue);
                }
                else
                {
                    element.SetElementMultipleSelect(selectType, setValue);
                }

            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.DropdownSelection;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SetElementSelectFailed, eComponentType.DropdownSelection, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetElementCheck(string selector, int check, int timeout = 10000)
        {
            // Sets the checked state of a radio button or checkbox from check.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "SetElementCheck";
                message.selector = selector;
                message.check = check;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.RadioCheckboxSet);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.RadioCheckboxSet;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.RadioCheckboxSet, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                element.SetElementCheck(check);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.RadioCheckboxSet;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.SetElementRadioCheck, eComponentType.RadioCheckboxSet, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetRegion(string selector, int positionType = 3, int timeout = 10000)
        {
            // Returns the element's rectangle, for region kind positionType (default 3), as x, y,
            // width and height strings.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetRegion";
                message.selector = selector;
                message.positionType = positionType;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.ElementPositionInformation);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                // The lookup runs with gbMove false. Every exit, success and both catches, sets it
                // back to true, whatever it was before the call.
                GobalWebBrowser.gbMove = false;
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
                GobalWebBrowser.gbMove = true;
            }
            catch (RPAException rpa)
            {
                GobalWebBrowser.gbMove = true;
                rpa.ComponentType = eComponentType.ElementPositionInformation;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                GobalWebBrowser.gbMove = true;
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ElementPositionInformation, ex);
                return RPAExceptionErroMessage(rpa);
            }

            GobalWebBrowser.gbMove = true;

            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                // Example: a rectangle at (10,20) of size 300 by 40 gives
                // {"x":"10","y":"20","width":"300","height":"40"} as nested JSON in info.
                Rectangle rectangle = element.GetRegion(positionType);
                ScreenRegion getRegionInfo = new ScreenRegion();
                getRegionInfo.x = rectangle.X.ToString();
                getRegionInfo.y = rectangle.Y.ToString();
                getRegionInfo.width = rectangle.Width.ToString();
                getRegionInfo.height = rectangle.Height.ToString();
                j.info = JsonHelper.JsonByNewtonJson(getRegionInfo);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementPositionInformation;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.PropertyElementIssue, eComponentType.ElementPositionInformation, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FindElementWithPicPath(string selector, string strPicPath)
        {
            // Compares the element with the picture at strPicPath and replies "ok" or "no".
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "FindElementWithPicPath";
                // The Java request carries only the action and selector.
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.ElementPictureComparison);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementPictureComparison;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ElementPictureComparison, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                string result = element.FindElementWithPicPath(strPicPath);
                // Only the exact lower-case text "true" counts as a match, unlike GetButtonEnable
                // and GetElementCheck, which lower-case first.
                j.info = result == "true" ? "ok" : "no";
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementPictureComparison;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ElementPictureComparison, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result2 = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string IsElementExist(string selector, bool isHighlighting = false, string cvExecutionServiceURL = "", int timeout = 10000)
        {
            // Replies "ok" when the element can be found, or flashes its region instead when
            // isHighlighting is true. Java selectors use separate Java actions for the two cases.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                if (isHighlighting)
                {
                    JavaMessage message = new JavaMessage();
                    // The highlighting variant asks the Java side for the element's rectangle
                    // inside its info text.
                    message.action = "IsElementExist2";
                    message.selector = selector;
                    message.findOnce = true;
                    allDone.Reset();
                    this.pipeclient.PushMessage(message);
                    //超时10s
                    if (WaitJavaReply())
                    {
                        try
                        {
                            string result = msgRet;
                            var jobj = JsonHelper.JsonDesByNewtonJson<JMessage>(result);
                            string rrr = jobj.info;
                            // Info with no ")" after its first character is passed back unchanged,
                            // so a Java reply without a rectangle still reaches the caller.
                            if (rrr.IndexOf(")") > 0)
                            {
                                // Takes the text between the first "(" and the first ")"; for example
                                // "found(10:20:30:40)" gives 10, 20, 30 and 40. Fewer than four parts
                                // or a non-number throws, which is answered as an error.
                                rrr = rrr.Substring(rrr.IndexOf("(") + 1, rrr.IndexOf(")") - rrr.IndexOf("(") - 1);
                                string[] aaa = rrr.Split(':');
                                // int.Parse accepts negative numbers, so a rectangle may have
                                // negative coordinates or sizes.
                                Rectangle rectangle = new Rectangle(int.Parse(aaa[0]), int.Parse(aaa[1]), int.Parse(aaa[2]), int.Parse(aaa[3]));
                                // An all-zero rectangle is treated as found but not highlightable:
                                // the reply keeps the Java status and message with info "ok".
                                if (rectangle != Rectangle.Empty)
                                {
                                    // Both sizes must be zero or negative to be refused; one
                                    // positive size is enough to highlight.
                                    if (rectangle.Width <= 0 && rectangle.Height <= 0)
                                    {
                                        // Answered as an error reply by the catch below.
                                        throw new AutomationException(eErrorMessageType.NegativeNumberOfPixels);
                                    }
                                    // The highlight's own reply, "ok" or an error, becomes this
                                    // method's reply.
                                    return Highlighting(rectangle);
                                }
                                else
                                {
                                    var msg = JsonHelper.JsonByNewtonJson(new JMessage()
                                    {
                                        status = jobj.status,
                                        message = jobj.message,
                                        info = "ok",
                                    });
                                    return StringToUniCode(msg);
                                }
                            }
                            else
                            {
                                return result;
                            }
                        }
                        catch (RPAException rpa)
                        {
                            rpa.ComponentType = eComponentType.FindSpecifiedElement;
                            return RPAExceptionErroMessage(rpa);
                        }
                        catch (Exception ex)
                        {
                            RPAException rpa = new RPAException(eErrorMessageType.GetElementEnableStatus, eComponentType.FindSpecifiedElement, ex);
                            return RPAExceptionErroMessage(rpa);
                        }
                    }
                    else
                    {
                        RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.FindSpecifiedElement);
                        return RPAExceptionErroMessage(rpa);
                    }
                }
                else
                {
                    JavaMessage message = new JavaMessage();
                    message.action = "IsElementExist";
                    message.selector = selector;
                    message.findOnce = true;
                    allDone.Reset();
                    this.pipeclient.PushMessage(message);
                    //超时10s
                    if (WaitJavaReply())
                    {
                        return msgRet;
                    }
                    else
                    {
                        RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.FindSpecifiedElement);
                        return RPAExceptionErroMessage(rpa);
                    }
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                // This lookup passes true as the third FromSelector argument, unlike most
                // operations here, which pass false.
                element = GuiElement.FromSelector(selector, firstSelector, true, cvExecutionServiceURL);
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.FindSpecifiedElement;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetElementEnableStatus, eComponentType.FindSpecifiedElement, ex);
                return RPAExceptionErroMessage(rpa);
            }

            j.info = element == null ? "no" : "ok";

            // With highlighting on, the reply comes from Highlighting(element) instead of the "ok"
            // built above.
            if (isHighlighting && element != null)
            {
                return Highlighting(element);
            }
            else
            {
                string result = JsonHelper.JsonByNewtonJson(j);
                return StringToUniCode(result);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSubElements(string selector, int timeout = 10000)
        {
            // Returns the element's sub-elements as info. Java selectors are answered by the Java
            // process.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetSubElements";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.TraverseSubelement);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            try
            {
                // Like IsElementExist, the lookup passes true as the third argument.
                GuiElement element = GuiElement.FromSelector(selector, firstSelector, true, "");
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                j.info = element.GetSubElements();
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.TraverseSubelement;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedGetSubElements, eComponentType.TraverseSubelement, ex);
                return RPAExceptionErroMessage(rpa);
            }
            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ElementShot(string selector, string filepath, int timeout = 10000)
        {
            // Saves an element screenshot to filepath. For Java selectors it sends the same
            // "ElementScreenshot" action as ElementScreenshot.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "ElementScreenshot";
                message.selector = selector;
                message.snapFilepath = filepath;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.ElementkScreenshot);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementkScreenshot;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.ElementkScreenshot, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                // Local elements use the informative screenshot call rather than the region
                // screenshot used by ElementScreenshot.
                element.CaptureInformativeScreenshotToFile(filepath);
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementkScreenshot;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedTakeScreenshot, eComponentType.ElementkScreenshot, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FindRelativeElementsInfo(string selector, string strSelector)
        {
            // Finds elements near the located element by strSelector and returns them as a JSON
            // array text.
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "FindRelativeElementsInfo";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.FindNearbyElement);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                // gbRelative is true only while the lookup runs and is set back to false on each
                // exit path, so later lookups do not see it.
                GobalWebBrowser.gbRelative = true;
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
                GobalWebBrowser.gbRelative = false;
            }
            catch (RPAException rpa)
            {
                GobalWebBrowser.gbRelative = false;
                rpa.ComponentType = eComponentType.FindNearbyElement;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                GobalWebBrowser.gbRelative = false;
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.FindNearbyElement, ex);
                return RPAExceptionErroMessage(rpa);
            }

            try
            {
                GobalWebBrowser.gbRelative = false;
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                JArray jArray = new JArray();
                // The array is filled in place through the reference argument. An empty result is
                // answered as ElementNotFound.
                element.FindRelativeElementsInfo(strSelector, ref jArray);
                if (jArray.Count != 0)
                {
                    j.info = jArray.ToString();
                }
                else
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.FindNearbyElement;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.FailedToFindRelativeElement, eComponentType.FindNearbyElement, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RDPLock(string username, string pwd)
        {
            // Opens an RDP session to the local machine on the standard RDP port with the given
            // account.
            JMessage j = new JMessage();
            j.status = 1;
            try
            {
                rdp = new RDP();
                // Missing credentials give a status 0 reply through the normal return path, not
                // through an exception.
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(pwd))
                {
                    RPAException rpaEx = new RPAException(eErrorMessageType.RDPParamsIsNull, eComponentType.RDPLogin);
                    j.status = 0;
                    j.message = rpaEx.ErrorMessage;
                }
                else
                {
                    // The connection is attempted only after RdpService reports it is ready;
                    // otherwise the reply uses the RDPURLIsNull error.
                    if (!RdpService.GetInstance().EnsureConnected(true))
                    {
                        RPAException rpaEx = new RPAException(eErrorMessageType.RDPURLIsNull, eComponentType.RDPLogin);
                        j.status = 0;
                        j.message = rpaEx.ErrorMessage;
                    }
                    else
                    {
                        rdp.Connect("127.0.0.1", "", username, pwd, 3389, null);
                    }
                }

            }
            catch (FreeRDP.Exceptions.FreeRdpException ex)
            {
                RPAException rpaEx = new RPAException(eErrorMessageType.LoginFailedExistence, eComponentType.RDPLogin, ex);
                j.status = 0;
                j.message = rpaEx.ErrorMessage;
                return RPAExceptionErroMessage(rpaEx);
            }
            catch (RPAException rpaEx)
            {
                rpaEx.ComponentType = eComponentType.RDPLogin;
                j.status = 0;
                j.message = rpaEx.ErrorMessage;
                return RPAExceptionErroMessage(rpaEx);
            }
            catch (Exception ex)
            {
                RPAException rpaEx = new RPAException(eErrorMessageType.LoginFailed, eComponentType.RDPLogin, ex);
                return RPAExceptionErroMessage(rpaEx);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RDPUnlock(string username, string pwd)
        {
            // Asks RdpService to unlock the session with the given account and returns its result.
            JMessage j = new JMessage();
            try
            {
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(pwd))
                {
                    RPAException rpaEx = new RPAException(eErrorMessageType.RDPParamsIsNull, eComponentType.UnlockOperator);
                    j.status = 0;
                    j.message = rpaEx.ErrorMessage;
                }
                else
                {
                    // The service's own JMessage replaces the local one, so its status and message
                    // become the reply.
                    j = RdpService.GetInstance().RDPUnlock(username, pwd);
                    // Any status other than 1 becomes status 0. The service's message is wrapped
                    // into the UnlockFailed text and returned as CustomMessage.
                    if (j.status != 1)
                    {
                        RPAException rpaEx = new RPAException(eErrorMessageType.UnlockFailed, eComponentType.UnlockOperator, j.message);
                        j.status = 0;
                        j.message = rpaEx.CustomMessage;
                    }
                    else
                    {
                        j.status = 1;
                        j.message = j.message;
                    }
                }
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.UnlockOperator;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpaEx = new RPAException(eErrorMessageType.UnlockFailed, eComponentType.UnlockOperator, ex);
                return RPAExceptionErroMessage(rpaEx);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RunPowerShellCommand(string scriptCode)
        {
            string result = "";
            string errmsg = "";

            Process process = new Process();
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            processStartInfo.LoadUserProfile = true;
            processStartInfo.FileName = "powershell.exe";
            processStartInfo.Arguments = " -command " + scriptCode;
            processStartInfo.UseShellExecute = false; //是否使用操作系统shell启动
            processStartInfo.RedirectStandardInput = false; //接受来自调用程序的输入信息
            processStartInfo.RedirectStandardOutput = true; //由调用程序获取输出信息
            processStartInfo.RedirectStandardError = true; //重定向标准错误输出
            processStartInfo.CreateNoWindow = true; //不显示程序窗口
            process.StartInfo = processStartInfo;

            try
            {
                if (process.Start())
                {
                    process.WaitForExit(2000);

                    result = process.StandardOutput.ReadToEnd();
                    errmsg = process.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(errmsg))
                    {
                        throw new System.Exception(errmsg);
                    }
                }
                return result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }

            }
        }

        //获取屏幕缩放比例
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetScaler()
        {
            // Returns the ratio of GetDeviceCaps index 117 to index 10 for the desktop device
            // context, or 0 when reading fails. Example: 2160 over 1440 gives 1.5.
            float scaler = 0;
            try
            {
                // A zero window handle gives a Graphics object for the whole desktop.
                IntPtr desktopwnd = IntPtr.Zero;
                Graphics g = Graphics.FromHwnd(desktopwnd);
                IntPtr dc1 = g.GetHdc();
                int dpi = GetDeviceCaps(dc1, 10);
                scaler = GetDeviceCaps(dc1, 117) / (float)dpi;

                return scaler;
            }
            catch (RPAException ex)
            {
                // The RPAException is tagged with the scaler component but not rethrown; the
                // caller gets 0.
                ex.ComponentType = eComponentType.ScreenScaler;
                return scaler;
            }
            catch (Exception ex)
            {
                NLogger.Default.Error(ex);
                return scaler;
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GuiElement_OnCanceled()
        {
            // Runs when a capture pick is cancelled. It marks the reply of the Capture or
            // CaptureByRegion call in progress with status -1 and the same cancel text as
            // CaptureCV.
            if (jMessage != null)
            {
                jMessage.status = -1;
                jMessage.message = "取消CV捕获";
            }
            // Clearing the selector keeps a partly picked element out of the reply.
            captureSelector = string.Empty;
        }

        //获取表格数据
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTable(string selector, string input)
        {
            // Returns the table element's text as info. Java selectors are handled by the Java
            // action "GetTable".
            string firstSelector;
            GuiElement.ParseSelector(ref selector, out firstSelector);
            if (firstSelector.ToLower() == "java")
            {
                JavaMessage message = new JavaMessage();
                message.action = "GetTable";
                message.selector = selector;
                allDone.Reset();
                this.pipeclient.PushMessage(message);
                //超时10s
                if (WaitJavaReply())
                {
                    return msgRet;
                }
                else
                {
                    RPAException rpa = new RPAException(eGuiType.java, eErrorMessageType.ServiceIsFail, eComponentType.TableDataExporting);
                    return RPAExceptionErroMessage(rpa);
                }
            }

            JMessage j = new JMessage();
            j.status = 1;
            GuiElement element = null;
            try
            {
                // Lookup errors are tagged as table export; errors while reading the text, in the
                // next block, as element get-text.
                element = GuiElement.FromSelector(selector, firstSelector, false, "");
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.TableDataExporting;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.ElementNotFound, eComponentType.TableDataExporting, ex);
                return RPAExceptionErroMessage(rpa);
            }
            try
            {
                if (element == null)
                {
                    throw new RPAException(eErrorMessageType.ElementNotFound);
                }

                // The table is read through the element's GetText, the same call GetText uses.
                string text = element.GetText();
                j.info = text;
            }
            catch (RPAException rpa)
            {
                rpa.ComponentType = eComponentType.ElementGetText;
                j.status = 0;
                j.message = rpa.ErrorMessage;
                return RPAExceptionErroMessage(rpa);
            }
            catch (Exception ex)
            {
                RPAException rpa = new RPAException(eErrorMessageType.GetTextFailed, eComponentType.ElementGetText, ex);
                return RPAExceptionErroMessage(rpa);
            }

            string result = JsonHelper.JsonByNewtonJson(j);
            return StringToUniCode(result);
        }



        #endregion

    }
}
