/*
 * Opens the capture dialog in configuration mode (StartConfig) or rule-driven capture mode
 * (StartCapture) and returns the "info" part of the JSON result it produces. Each entry point
 * creates the form and clears the window handles in PublicConfig, then runs IEInitSetting, which
 * checks the JS file, records the window at the screen centre and resizes the browser. On success
 * it resets the shared flags, shows the form modally, then calls IEEndProcess to wait for
 * execution to end, restore the browser and fill in a default error. The result travels through
 * PublicConfig.gstrCapture, which is read and then cleared.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.DataCapture
{
    public class CaptureInterface
    {
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics(int nIndex);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr WindowFromPoint(int xPoint, int yPoint);

        // 显示警告提示框
        private static void ShowWarning(string strText)
        {
            MessageBox.Show(strText, "警告", MessageBoxButtons.OK, MessageBoxIcon.None,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
        }

        // 生成错误返回信息
        private static string BuildErrorInfo(int nCode, string strInfo)
        {
            // Builds an indented error object such as {"retCode":"ERROR","code":14,"info":"..."},
            // the shape GetResultInfo reads back.
            JObject objRet = new JObject();
            objRet["retCode"] = "ERROR";
            objRet["code"] = nCode;
            objRet["info"] = strInfo;
            return objRet.ToString();
        }

        // 解析返回信息，出错时抛出异常
        private static JToken GetResultInfo(string strResult)
        {
            // Any result whose retCode is "ERROR" becomes an exception carrying its info text, so
            // every error path here reaches the caller as a thrown Exception rather than a return
            // value.
            JObject objRet = JObject.Parse(strResult);
            if (objRet["retCode"].ToString() == "ERROR")
            {
                throw new Exception(objRet["info"].ToString());
            }
            return objRet["info"];
        }

        /// <summary>
        /// Returns "" on success and error JSON otherwise; nCode1 is used when the JS file is
        /// missing and nCode2 when resizing fails, and both callers pass 14 and 28.
        /// </summary>
        public static string IEInitSetting(string strJSFile, int nCode1, int nCode2)
        {
            if (File.Exists(strJSFile))
            {
                PublicConfig.LogTrace(string.Format("StartConfig JS:{0}", strJSFile));
            }
            else
            {
                string strInfo = string.Format("JS文件不存在:{0}", strJSFile);
                ShowWarning(strInfo);
                return BuildErrorInfo(nCode1, strInfo);
            }

            // Indexes 0 and 1 are the primary screen width and height, so on 1920x1080 the window
            // at (960, 540) is stored before ResizeWebBrowser runs.
            int nScreenX = GetSystemMetrics(0);
            int nScreenY = GetSystemMetrics(1);
            PublicConfig.gIntPtrDoc = WindowFromPoint(nScreenX / 2, nScreenY / 2);

            ResizeWebBrowser objResize = new ResizeWebBrowser();
            if (!objResize.GetResizedUpIEExecutorDocument())
            {
                // Passes gstrCapture on unchanged; callers treat an empty value as success and a
                // non-empty one as result JSON.
                return PublicConfig.gstrCapture;
            }

            if (!objResize.ResizeToTopWindow())
            {
                string strInfo = "采集页加载显示有误，请确保该目标采集页为当前屏幕窗体!";
                ShowWarning(strInfo);
                return BuildErrorInfo(nCode2, strInfo);
            }

            return "";
        }

        public static void IEEndProcess(int nCode)
        {
            int nWait = 0;
            // Polls every 100 ms with no time limit, logging about every 3.1 s (31 passes) while
            // gbExecBeginAnd stays 1.
            while (PublicConfig.gbExecBeginAnd == 1)
            {
                nWait = nWait + 1;
                if (nWait > 30)
                {
                    PublicConfig.LogTrace(string.Format("Thread Not Exit {0}", nCode));
                    nWait = 0;
                }
                Thread.Sleep(100);
            }

            // Listener removal, browser restart and frame maximizing come first; CheckRet runs
            // last, so gstrCapture is never empty when this returns.
            PublicConfig.RemoveIEDocAndListener();
            SetStartIEBrowser();

            ResizeWebBrowser objResize = new ResizeWebBrowser();
            objResize.ResizeIEFrameToTopWindowMax();
            CheckRet();
        }

        /// <summary>
        /// Returns the info token as compact JSON (Formatting.None), whereas StartCapture returns
        /// it indented.
        /// </summary>
        public static string StartConfig(string strJSFile, string strlistDesc, string strUrl = "www.baidu.com")
        {
            NLogger.Default.Trace("Interface StartConfig");
            // Mode 1 is configuration; the same value is set on _typeOperation, which CheckIEWeb
            // reads to choose between warning and aborting.
            PublicConfig.gformCapture = new DataCaptureForm(1, strUrl);
            PublicConfig.gIntPtrDoc = IntPtr.Zero;
            PublicConfig.gIntPtrIEFrame = IntPtr.Zero;

            string strInit = IEInitSetting(strJSFile, 14, 28);
            if (strInit != "")
            {
                // Clears handles and the form so a failed start leaves no stale state;
                // GetResultInfo then throws with the error text.
                PublicConfig.gIntPtrDoc = IntPtr.Zero;
                PublicConfig.gIntPtrIEFrame = IntPtr.Zero;
                PublicConfig.gformCapture = null;
                return GetResultInfo(strInit).ToString(Formatting.None);
            }

            // These flags must be reset before ShowDialog, since the form and the background check
            // read them during the dialog.
            PublicConfig.gbRulesGet = false;
            PublicConfig.gstrCapture = "";
            PublicConfig.gbCloseForm = false;
            PublicConfig.gstrJSFileName = strJSFile;
            PublicConfig.gstrListDesc = strlistDesc;
            PublicConfig.gformCapture._typeOperation = 1;
            PublicConfig.gformCapture.Opacity = 1d;
            // Blocks until the dialog closes.
            PublicConfig.gformCapture.ShowDialog();
            PublicConfig.LogTrace(string.Format("StartConfig Ret:{0}", PublicConfig.gstrCapture));

            // Clearing gbExecJS ends the CheckIEWeb polling loop on its next pass.
            PublicConfig.gbExecJS = false;
            PublicConfig.gbRulesGet = false;
            IEEndProcess(1);
            PublicConfig.gIntPtrDoc = IntPtr.Zero;
            PublicConfig.gIntPtrIEFrame = IntPtr.Zero;

            // Because CheckRet has filled gstrCapture, a cancelled run arrives here as code 20 and
            // GetResultInfo throws.
            string strRet = string.Format("{0}", PublicConfig.gstrCapture);
            PublicConfig.gstrCapture = "";
            if (strRet != "")
            {
                return GetResultInfo(strRet).ToString(Formatting.None);
            }
            return strRet;
        }

        /// <summary>
        /// Mode 2 passes strRule to the form through _strRule; the result is returned as indented
        /// JSON.
        /// </summary>
        public static string StartCapture(string strRule, string strJSFile, string strUrl = "www.baidu.com")
        {
            NLogger.Default.Trace("Interface StartCapture");
            PublicConfig.gformCapture = new DataCaptureForm(2, strUrl);
            PublicConfig.gIntPtrDoc = IntPtr.Zero;
            PublicConfig.gIntPtrIEFrame = IntPtr.Zero;

            string strInit = IEInitSetting(strJSFile, 14, 28);
            if (strInit != "")
            {
                PublicConfig.gIntPtrDoc = IntPtr.Zero;
                PublicConfig.gIntPtrIEFrame = IntPtr.Zero;
                PublicConfig.gformCapture = null;
                return GetResultInfo(strInit).ToString();
            }

            PublicConfig.gbRulesGet = false;
            PublicConfig.gstrCapture = "";
            PublicConfig.gbCloseForm = false;
            PublicConfig.gstrJSFileName = strJSFile;
            PublicConfig.gformCapture._typeOperation = 2;
            PublicConfig.gformCapture._strRule = strRule;
            PublicConfig.gformCapture.Opacity = 1d;
            PublicConfig.gformCapture.ShowDialog();
            PublicConfig.LogTrace(string.Format("StartCapture Ret:{0}", PublicConfig.gstrCapture));

            PublicConfig.gbExecJS = false;
            PublicConfig.gbRulesGet = false;
            IEEndProcess(2);
            PublicConfig.gIntPtrDoc = IntPtr.Zero;
            PublicConfig.gIntPtrIEFrame = IntPtr.Zero;

            string strRet = string.Format("{0}", PublicConfig.gstrCapture);
            PublicConfig.gstrCapture = "";
            if (strRet != "")
            {
                return GetResultInfo(strRet).ToString();
            }
            return strRet;
        }

        public static void CheckRet()
        {
            if (PublicConfig.gstrCapture == "")
            {
                // Code 20 marks a dialog closed or aborted without producing a result.
                PublicConfig.gstrCapture = BuildErrorInfo(20, "人为中止采集配置过程或者采集配置过程报错中止！");
            }
        }

        public static void SetStartIEBrowser()
        {
            TransferEngineMessage objTransfer = new TransferEngineMessage();
            objTransfer.IEFromEngineToExecutorMessageByStartBrowser();
        }
    }
}
