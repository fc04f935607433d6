/*
 * Shows a borderless strip along the bottom of the primary screen that hosts an embedded IE
 * WebBrowser on a local configure page, and on that page's first load wires it back into the
 * engine. The constructor measures the screen and DPI factor, lays out the controls and starts
 * navigation. DocumentCompleted then finds the page's IHTMLDocument2 through a screen point,
 * stores it in PublicConfig and registers a DocumentEventListenerDown. After that, depending on
 * the operation type, it sends rules and starts configuration or sends config and starts capture.
 * The two COM-visible listener classes, each guarded by its own shared mutex, read message text
 * from a fixed element id and pass it to a resolver.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.Runtime.InteropServices;
using MSHTML;
using Newtonsoft.Json;


using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.DataCapture
{
    /// <summary>
    /// 元素配置
    /// </summary>
    public partial class DataCaptureForm : Form
    {
        /// <summary>
        /// Called first in the constructor, before any window exists, so GetSystemMetrics and
        /// GetDeviceCaps report physical pixels rather than DPI-virtualized values.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetProcessDPIAware();


        /// <summary>
        /// With index 0 and 1 this returns the primary screen's width and height in pixels, which
        /// the constructor stores in _Width and _Height.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics(int nIndex);
        ///////////////////////////////////get DPI////////////////
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Called with IntPtr.Zero, this returns a device context for the whole screen, which
        /// GetDeviceCapsEX queries for its vertical DPI.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetDC(IntPtr ptr);
        ///////////////////////////////////variable////////////////
        public IHTMLDocument2 _htmlDoc2;
        /// <summary>
        /// Screen width and height in pixels; InitControls and the document lookup point in
        /// DocumentCapture and DocumentConfigure are computed from them.
        /// </summary>
        public int _Width;
        public int _Height;
        //判断初始化
        public int _FirstLoad;
        //检测类型
        public int _typeOperation;
        //Rule
        public string _strRule;
        //DPI比例
        public double _dpi;
        //文档类型
        public int _BrowserType;

        //构造函数
        public DataCaptureForm(int nType, string strUrl="www.baidu.com")
        {
            // Must come before InitializeComponent creates the window handle, or later metric and
            // DPI queries could return scaled values.
            SetProcessDPIAware();

            //初始化组件
            InitializeComponent();

            _Width = GetSystemMetrics(0);
            _Height = GetSystemMetrics(1);

            //操作类型：1 配置；2 采集
            _typeOperation = nType;

            //IE
            _BrowserType = 1;
            // Clears shared state that an earlier capture form may have left, before InitControls
            // starts a new navigation.
            PublicConfig.gbRulesGet=false;
            PublicConfig.RemoveIEDocAndListener();

            // Must be computed before InitControls, since every size and offset there is
            // multiplied by _dpi.
            _dpi = GetDeviceCapsEX();

            // Counts DocumentCompleted events; only the event seen while this is 0 runs setup.
            _FirstLoad = 0;
            //配置页面
            if (_typeOperation == (int)EMDataCaptureFuncs.MD_DATA_CAPTURE_CONFIG)
            {
                // Both modes use the same layout and the same page; the mode only matters later in
                // DocumentCompleted.
                InitControls();
            }
            //采集页面
            else if (_typeOperation == (int)EMDataCaptureFuncs.MD_DATA_CAPTURE_DATA_CAPTURE)
            {
                InitControls();
            }

            return;
        }

        /// <summary>
        /// Docks the form to the bottom 30% of the screen and sizes the controls in logical units
        /// times _dpi. Example at 1920x1080 with _dpi 1: the form is at (0, 736) and is 1920 by
        /// 316; at _dpi 1.5 the close glyph sits at x = 1920 - 36 = 1884.
        /// </summary>
        public void InitControls()
        {
            // Convert.ToInt32 on a double rounds half-values to the nearest even integer.
            this.Location = new Point(Convert.ToInt32(0), Convert.ToInt32(_Height * 0.70 - 20 * _dpi));
            this.Size = new Size(Convert.ToInt32(_Width), Convert.ToInt32(_Height * 0.30 - 8 * _dpi));

            pictureBox1.Location = new Point(Convert.ToInt32(10 * _dpi), Convert.ToInt32(4 * _dpi));
            pictureBox1.Width = Convert.ToInt32(16 * _dpi);
            pictureBox1.Height = Convert.ToInt32(16 * _dpi);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;

            label1.Location = new Point(Convert.ToInt32(28 * _dpi), Convert.ToInt32(4 * _dpi));
            label1.Size = new Size(Convert.ToInt32(96 * _dpi), Convert.ToInt32(16 * _dpi));
            label1.Text = "数据采集";

            // pictureBoxClose2 is a larger click target behind the close glyph. It spans x from
            // _Width-26 to _Width-12 in logical units, and the 10-unit glyph at _Width-24 sits
            // inside it. Both boxes call DataCaptureClose.
            pictureBoxClose2.Location = new Point(Convert.ToInt32(_Width - 26 * _dpi), Convert.ToInt32(6 * _dpi));
            pictureBoxClose2.Width = Convert.ToInt32(14 * _dpi);
            pictureBoxClose2.Height = Convert.ToInt32(14 * _dpi);

            // Sent to the back so the glyph box draws over it.
            pictureBoxClose2.SendToBack();

            pictureBoxClose.Location = new Point(Convert.ToInt32(_Width - 24 * _dpi), Convert.ToInt32(8 * _dpi));
            pictureBoxClose.Width = Convert.ToInt32(10 * _dpi);
            pictureBoxClose.Height = Convert.ToInt32(10 * _dpi);
            pictureBoxClose.SizeMode = PictureBoxSizeMode.StretchImage;

            // Same arrangement for minimize: the backing box covers _Width-50 to _Width-36 and the
            // 12-by-8 glyph starts one unit in. Both boxes call DataCaptureMini.
            pictureBoxMini2.Location = new Point(Convert.ToInt32(_Width - 50 * _dpi), Convert.ToInt32(6 * _dpi));
            pictureBoxMini2.Width = Convert.ToInt32(14 * _dpi);
            pictureBoxMini2.Height = Convert.ToInt32(14 * _dpi);

            pictureBoxMini2.SendToBack();

            pictureBoxMini.Location = new Point(Convert.ToInt32(_Width - 49 * _dpi), Convert.ToInt32(6 * _dpi));
            pictureBoxMini.Width = Convert.ToInt32(12 * _dpi);
            pictureBoxMini.Height = Convert.ToInt32(8 * _dpi);
            pictureBoxMini.SizeMode = PictureBoxSizeMode.StretchImage;

            webBrowser1.Location = new Point(Convert.ToInt32(8 * _dpi), Convert.ToInt32(24 * _dpi));
            // The browser starts 24 units down and is 32 units shorter than the band, so it ends 8
            // units above the form bottom, which the form's own 8-unit reduction offsets. It also
            // leaves 8 units on each side.
            webBrowser1.Size = new Size(Convert.ToInt32(_Width - 16 * _dpi), Convert.ToInt32(_Height * 0.30 - 32 * _dpi));
            //静音
            ((SHDocVw.IWebBrowser2)webBrowser1.ActiveXInstance).Silent = true;
            webBrowser1.ScrollBarsEnabled = true;
            // Navigation only starts here; the rest of setup runs from DocumentCompleted once the
            // page loads.
            webBrowser1.Navigate("http://localhost:3333/resources/support/xiaozhangyu/configure/configure.html");
        }

        /// <summary>
        /// Other code can close this form by sending PublicConfig.WM_WINFORM_CLOSE to the handle
        /// stored in gIntPtrWnd; that message is consumed and not passed to the base class.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == PublicConfig.WM_WINFORM_CLOSE)
            {
                this.Close();
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Maps the screen's LOGPIXELSY to a Windows scaling step, accepting one DPI either side of
        /// each nominal value. For example, 144 gives 1.5 and 121 gives 1.25. A value outside the
        /// listed triples, such as 100, leaves the result at 0.
        /// </summary>
        public double GetDeviceCapsEX()
        {
            //LOGPIXELSY
            int dpi_all = GetDeviceCaps(GetDC(IntPtr.Zero), 88);
            double ipi_set = 0;
            switch (dpi_all)
            {
                case 95:
                case 96:
                case 97:
                    ipi_set = 1;
                    break;
                case 119:
                case 120:
                case 121:
                    ipi_set = 1.25;
                    break;
                case 143:
                case 144:
                case 145:
                    ipi_set = 1.50;
                    break;
                case 167:
                case 168:
                case 169:
                    ipi_set = 1.75;
                    break;
                case 191:
                case 192:
                case 193:
                    ipi_set = 2;
                    break;
                case 215:
                case 216:
                case 217:
                    ipi_set = 2.25;
                    break;
                case 239:
                case 240:
                case 241:
                    ipi_set = 2.50;
                    break;
                case 263:
                case 264:
                case 265:
                    ipi_set = 2.75;
                    break;
                case 287:
                case 288:
                case 289:
                    ipi_set = 3;
                    break;
            }

            return ipi_set;
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataCaptureForm_Load(object sender, EventArgs e)
        {
        }
        #region 数据采集UI创建

        /// <summary>
        /// Used in capture mode. The lookup point is the horizontal centre of the screen at 85% of
        /// its height. At 1920x1080 with _dpi 1 it is (968, 902), which lies inside the browser's
        /// screen area of y 760 to 1052. If the layout in InitControls changes, this point must
        /// still fall on the browser.
        /// </summary>
        public void DocumentCapture()
        {
            //非页面加载完毕状态
            bool bGetReadyStateComplete = false;
            //配置页面加载完毕
            bool bDocumentLoad = GetWebBrowser(Convert.ToInt32(_Width + 16 * _dpi) / 2, Convert.ToInt32(_Height * 0.85 - 16 * _dpi));
            if (bDocumentLoad == true)
            {
                PublicConfig.ghtmlDownDoc = _htmlDoc2 as HTMLDocument;
                PublicConfig.ghtmlDownDoc2 = _htmlDoc2;
                // If the page is not yet complete, setup stops with no listener registered.
                // Because only the first DocumentCompleted is handled, nothing repeats this step.
                bGetReadyStateComplete = PublicConfig.GetReadyStateComplete(PublicConfig.ghtmlDownDoc2);
                //如果非页面加载完毕的状态
                if (bGetReadyStateComplete == false)
                {
                    return;
                }
                // A new listener replaces any earlier one in PublicConfig and is registered for
                // the event named by gstrElleTorEventOut.
                PublicConfig.gdocEventListenerDown = new DocumentEventListenerDown();
                try
                {
                    PublicConfig.LogTrace(string.Format("Configure addEventListener 1"));
                    PublicConfig.ghtmlDownDoc.addEventListener(PublicConfig.gstrElleTorEventOut, PublicConfig.gdocEventListenerDown, false);
                }
                catch (Exception)
                {
                    PublicConfig.ReturnErrorInfo(string.Format("配置页加载显示有误，请确保IE8及以上内核!"), Convert.ToInt32(EMDataCaptureLogMessageType.MD_DATA_CAPTURE_EXCEPTION));
                    return;
                }

                // The config message is sent only after the listener is registered, outside the
                // try, and before StartDataCapture runs with _strRule.
                TransferEngineMessage transferMessage = new TransferEngineMessage();
                transferMessage.FromEngineToConfigureMessageBySetConfig();
            }
            else
            {
                PublicConfig.ReturnErrorInfo(string.Format("配置页加载显示有误!"), Convert.ToInt32(EMDataCaptureLogMessageType.MD_DATA_CAPTURE_GET_DOCUMENT_FAIL));
                return;
            }
            ConfigDataCapture dataCapture = new ConfigDataCapture();
            dataCapture.StartDataCapture(_strRule);
        }

        /// <summary>
        /// Used in configuration mode, with the same lookup as DocumentCapture. Here sending the
        /// rules is inside the try, so a failure while sending them is reported as a communication
        /// error and configuration does not start.
        /// </summary>
        public void DocumentConfigure()
        {
            //非页面加载完毕状态
            bool bGetReadyStateComplete = false;
            //配置页面加载完毕
            bool bDocumentLoad = GetWebBrowser(Convert.ToInt32(_Width + 16 * _dpi) / 2, Convert.ToInt32(_Height * 0.85 - 16 * _dpi));
            if (bDocumentLoad == true)
            {
                PublicConfig.ghtmlDownDoc = _htmlDoc2 as HTMLDocument;
                PublicConfig.ghtmlDownDoc2 = _htmlDoc2;
                bGetReadyStateComplete = PublicConfig.GetReadyStateComplete(PublicConfig.ghtmlDownDoc2);
                //如果非页面加载完毕的状态
                if (bGetReadyStateComplete == false)
                {
                    return;
                }

                PublicConfig.gdocEventListenerDown = new DocumentEventListenerDown();
                try
                {
                    PublicConfig.LogTrace("Configure addEventListener 2");

                    PublicConfig.ghtmlDownDoc.addEventListener(PublicConfig.gstrElleTorEventOut, PublicConfig.gdocEventListenerDown, false);

                    TransferEngineMessage transferMessage2 = new TransferEngineMessage();
                    transferMessage2.FromEngineToConfigureMessageByRules();

                }
                catch (Exception)
                {
                    PublicConfig.ReturnErrorInfo(string.Format("配置页通信或者Rule格式有误，请确保IE8及以上内核且Rule格式正确!"), Convert.ToInt32(EMDataCaptureLogMessageType.MD_DATA_CAPTURE_COMMUNICATE));
                    return;
                }
            }
            else
            {
                // The shared document is cleared, so a DocumentEventListenerDown that is still
                // registered skips its work.
                PublicConfig.ghtmlDownDoc = null;
                PublicConfig.ReturnErrorInfo(string.Format("配置页加载显示有误!"), 8);
                return;
            }

            ConfigDataCapture configDataCapture = new ConfigDataCapture();
            configDataCapture.StartDataConfig();

        }

        /// <summary>
        /// The WebBrowser can raise this more than once, for example for frames or later
        /// navigations, but only the first event runs setup.
        /// </summary>
        private void DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            //只进入一次
            if (_FirstLoad == 0)
            {
                // Stores the window handle so other code can target WndProc's close message.
                PublicConfig.gIntPtrWnd = this.Handle;
                // Toggling TopMost on and then off brings the form to the front once without
                // keeping it above other windows, although the designer sets it to true.
                this.TopMost = true;
                this.TopMost = false;

                //配置
                if (_typeOperation == (int)EMDataCaptureFuncs.MD_DATA_CAPTURE_CONFIG)
                {
                    PublicConfig.gbRulesGet = false;
                    DocumentConfigure();
                }
                else if (_typeOperation == (int)EMDataCaptureFuncs.MD_DATA_CAPTURE_DATA_CAPTURE)
                {
                    PublicConfig.gbRulesGet = false;
                    DocumentCapture();
                }

                // Set even when setup returned early; FormClosed and DataCaptureClose reset it to
                // false.
                PublicConfig.gbExecJS = true;
            }
            _FirstLoad++;
        }

        /// <summary>
        /// 获取IE相关信息
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool GetWebBrowser(int x, int y)
        {
            // _htmlDoc2 takes whatever GetDocument2 returned, even when it reports failure;
            // callers only use it after checking the returned flag.
            IHTMLDocument2 element;
            bool bRet = PublicConfig.GetDocument2(x, y, out element);
            _htmlDoc2 = element;
            return (bRet);
        }
        #endregion
        /// <summary>
        /// Runs on every close path, including the WndProc message, so gbExecJS always ends false
        /// once the form has closed.
        /// </summary>
        private void DataCaptureForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            PublicConfig.gbExecJS = false;
        }
        //函数:关闭函数
        private void DataCaptureClose(object sender, EventArgs e)
        {
            PublicConfig.gbExecJS = false;
            Close();
        }
        //函数:最小化
        private void DataCaptureMini(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        //事件:关闭按键响应事件
        private void pictureBoxClose_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover turns both close boxes red and loads a white glyph from a relative path. A
            // load failure is ignored, so only the background changes when the file is missing.
            this.pictureBoxClose2.BackColor = Color.FromArgb(255, 255, 0, 0);
            this.pictureBoxClose.BackColor = Color.FromArgb(255, 255, 0, 0);
            try
            {
                this.pictureBoxClose.Load(string.Format("./dll/ElementSDKV1/CYVARO.RPA/数据采集关闭White.png"));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Restores the default background and glyph when the cursor leaves.
        /// </summary>
        private void pictureBoxClose_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxClose2.BackColor = SystemColors.Control;
            this.pictureBoxClose.BackColor = SystemColors.Control;
            try
            {
                this.pictureBoxClose.Load(string.Format("./dll/ElementSDKV1/CYVARO.RPA/数据采集关闭.png"));
            }
            catch (Exception)
            {
            }
        }
        //事件:最小化响应事件
        private void pictureBoxMini_MouseLeave(object sender, EventArgs e)
        {
            this.pictureBoxMini.BackColor = SystemColors.Control;
            this.pictureBoxMini2.BackColor = SystemColors.Control;
        }

        private void pictureBoxMini_MouseMove(object sender, MouseEventArgs e)
        {
            this.pictureBoxMini.BackColor = SystemColors.ControlLight;
            this.pictureBoxMini2.BackColor = SystemColors.ControlLight;
        }

        //加气泡提示
        private void pictureBoxClose_MouseEnter(object sender, EventArgs e)
        {
            // A new ToolTip is created and attached each time the cursor enters the close glyph.
            ToolTip tip = new ToolTip();
            tip.ShowAlways = true;
            tip.SetToolTip(pictureBoxClose, string.Format("关闭"));
        }
        private void pictureBoxMini_MouseEnter(object sender, EventArgs e)
        {
            ToolTip tip = new ToolTip();
            tip.ShowAlways = true;
            tip.SetToolTip(pictureBoxMini, string.Format("最小化"));
        }
    }
    /// <summary>
    /// 响应JS触发事件
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class DocumentEventListenerUp
    {
        /// <summary>
        /// DispId(0) makes this the default member, which the page calls when the object is used as
        /// an event handler. Under gUpMutex it reads ELLETOR_MESSAGE_ELEMENT_OUT from ghtmlUpDoc
        /// and passes any non-empty text to ResolveUpMessage.
        /// </summary>
        [DispId(0)]
        public void MethodForEventListener()
        {
            PublicConfig.LogTrace("Execute MethodForEventListener");
            PublicConfig.gUpMutex.WaitOne();
            PublicConfig.LogTrace("Execute MethodForEventListener EX");
            // The empty catch ensures that any exception inside the try still reaches
            // ReleaseMutex, so later events do not block on WaitOne.
            try
            {
                if (PublicConfig.ghtmlUpDoc!=null)
                {
                    string strText = "";
                    IHTMLElement element = null;
                    element = PublicConfig.ghtmlUpDoc.getElementById("ELLETOR_MESSAGE_ELEMENT_OUT");
                    if (element != null)
                    {
                        strText = element.innerText == null ? "" : element.innerText;
                    }
                    PublicConfig.LogTrace(string.Format("Execute MethodForEventListener strText:{0}", strText));
                    if (strText != "")
                    {
                        ResolveUpMessage resolveMessage = new ResolveUpMessage();
                        resolveMessage.ResolveMessage(strText);
                    }
                }
            }
            catch (Exception)
            {

            }
            PublicConfig.gUpMutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// 配置页触发事件
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class DocumentEventListenerDown
    {
        /// <summary>
        /// Mirror of DocumentEventListenerUp for the configure page, using gDownMutex, ghtmlDownDoc
        /// and ResolveDownMessage. This is the type that DocumentCapture and DocumentConfigure
        /// register.
        /// </summary>
        [DispId(0)]
        public void MethodForEventListener()
        {
            PublicConfig.LogTrace("Configure MethodForEventListener");
            PublicConfig.gDownMutex.WaitOne();
            PublicConfig.LogTrace("Configure MethodForEventListener EX");
            try
            {
                // Null after a failed lookup in DocumentConfigure, in which case the event only
                // logs and releases the mutex.
                if (PublicConfig.ghtmlDownDoc != null)
                {
                    string strText = "";
                    IHTMLElement element = null;
                    element = PublicConfig.ghtmlDownDoc.getElementById("ELLETOR_MESSAGE_ELEMENT_OUT");
                    if (element != null)
                    {
                        strText = element.innerText == null ? "" : element.innerText;
                    }
                    PublicConfig.LogTrace(string.Format("Configure MethodForEventListener strText:{0}", strText));
                    // Nothing is resolved when the element is missing or its text is null or
                    // empty.
                    if (strText != "")
                    {
                        ResolveDownMessage resolveMessage = new ResolveDownMessage();
                        resolveMessage.ResolveMessage(strText);
                    }
                }
            }
            catch (Exception)
            {

            }
            PublicConfig.gDownMutex.ReleaseMutex();
        }
    }
}
