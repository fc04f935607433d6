using System;
using System.Runtime.InteropServices;
using System.Threading;
using MSHTML;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.DataCapture
{
    /// <summary>
    /// The state one capture run shares between CaptureInterface, the form, the two pages' listeners and
    /// the watchdog: the "Down" document is the configure page inside the form, the "Up" document the
    /// target page in IE, where the executor script runs.
    /// </summary>
    public static class PublicConfig
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessageTimeout(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam, int fuFlags, int uTimeout, out UIntPtr lpdwResult);

        [DllImport("oleacc.dll", ExactSpelling = true, SetLastError = true)]
        private static extern int ObjectFromLresult(int lResult, ref Guid riid, int wParam, out IHTMLDocument2 ppvObject);

        /// <summary>WM_USER + 1000: posted to the form to close it.</summary>
        public const int WM_WINFORM_CLOSE = 0x0400 + 1000;

        /// <summary>The page raises this event on its document after writing ELLETOR_MESSAGE_ELEMENT_OUT.</summary>
        public static string gstrElleTorEventOut = "ElleTorEventOut";

        /// <summary>Raised on a page's document after the engine wrote SHI_ZAI_MESSAGE_ELEMENT_IN.</summary>
        public static string gstrShiZaiEventIn = "ShiZaiEventIn";

        /// <summary>The run's result, a retCode/code/info JSON object, or "".</summary>
        public static string gstrCapture = "";
        public static string gstrJSFileName = "";
        public static string gstrListDesc = "";

        public static DataCaptureForm gformCapture;
        public static IntPtr gIntPtrWnd = IntPtr.Zero;
        public static IntPtr gIntPtrDoc = IntPtr.Zero;
        public static IntPtr gIntPtrIEFrame = IntPtr.Zero;

        public static bool gbRulesGet;
        public static bool gbCloseForm;
        public static bool gbExecJS;
        /// <summary>1 while DealExecutorJS is injecting the executor script.</summary>
        public static int gbExecBeginAnd;

        public static HTMLDocument ghtmlDownDoc;
        public static IHTMLDocument2 ghtmlDownDoc2;
        public static HTMLDocument ghtmlUpDoc;
        public static DocumentEventListenerDown gdocEventListenerDown;
        public static DocumentEventListenerUp gdocEventListenerUp;

        public static Mutex gUpMutex = new Mutex();
        public static Mutex gDownMutex = new Mutex();
        public static Mutex gDownMutex2 = new Mutex();

        public static void LogTrace(string strText)
        {
            NLogger.Default.Trace(strText);
        }

        /// <summary>
        /// Keeps the error as the run's result and asks the form to close.
        /// </summary>
        public static void ReturnErrorInfo(string strInfo, int nCode)
        {
            JObject objRet = new JObject();
            objRet["retCode"] = "ERROR";
            objRet["code"] = nCode;
            objRet["info"] = strInfo;
            gstrCapture = objRet.ToString();
            gbCloseForm = true;
            LogTrace(string.Format("ReturnErrorInfo {0}", gstrCapture));
            if (gIntPtrWnd != IntPtr.Zero)
            {
                PostMessage(gIntPtrWnd, WM_WINFORM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// The document of the IE window under the screen point (x, y).
        /// </summary>
        public static bool GetDocument2(int x, int y, out IHTMLDocument2 document)
        {
            return GetDocumentFromWindow(WindowFromPoint(x, y), out document);
        }

        /// <summary>
        /// Asks an "Internet Explorer_Server" window for its document (WM_HTML_GETOBJECT).
        /// </summary>
        public static bool GetDocumentFromWindow(IntPtr hWnd, out IHTMLDocument2 document)
        {
            document = null;
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }
            int msg = RegisterWindowMessage("WM_HTML_GETOBJECT");
            UIntPtr result;
            SendMessageTimeout(hWnd, msg, IntPtr.Zero, IntPtr.Zero, 2, 1000, out result);
            if (result.ToUInt32() == 0)
            {
                return false;
            }
            Guid iid = typeof(IHTMLDocument2).GUID;
            ObjectFromLresult((int)result.ToUInt32(), ref iid, 0, out document);
            return document != null;
        }

        public static bool GetReadyStateComplete(IHTMLDocument2 document)
        {
            return document != null && document.readyState == "complete";
        }

        /// <summary>
        /// Takes the listeners off both pages and forgets the pages.
        /// </summary>
        public static void RemoveIEDocAndListener()
        {
            try
            {
                if (ghtmlDownDoc != null && gdocEventListenerDown != null)
                {
                    ghtmlDownDoc.removeEventListener(gstrElleTorEventOut, gdocEventListenerDown, false);
                }
                if (ghtmlUpDoc != null && gdocEventListenerUp != null)
                {
                    ghtmlUpDoc.removeEventListener(gstrElleTorEventOut, gdocEventListenerUp, false);
                }
            }
            catch (Exception ex)
            {
                LogTrace(string.Format("RemoveIEDocAndListener {0}", ex.Message));
            }
            ghtmlDownDoc = null;
            ghtmlDownDoc2 = null;
            ghtmlUpDoc = null;
            gdocEventListenerDown = null;
            gdocEventListenerUp = null;
        }
    }
}
