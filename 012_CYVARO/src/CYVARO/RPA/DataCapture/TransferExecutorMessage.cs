/*
 * Turns replies from an executor or configuration tool into a result for the hosting window, and
 * relays text into a loaded page. PostExitMessage wraps an outcome as JSON with code 33, info and
 * a retCode of ERROR or SUCCEED. It stores that JSON in PublicConfig.gstrCapture, raises
 * gbCloseForm and posts WM_WINFORM_CLOSE to gIntPtrWnd. FromExecutorToEngineMessage decides which
 * form an incoming data value gets, and FromExecutorToConfigureMessage hands text to the page
 * under gDownMutex2.
 */
using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SHDocVw;
using MSHTML;

using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.DataCapture
{
    class TransferExecutorMessage
    {
        public bool bClose = false;
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        #region 关闭窗口
        /// <summary>
        /// PostMessage only queues the close and returns, so the window acts on it later. For
        /// example, PostExitMessage("done", false) stores
        /// {"code":33,"info":"done","retCode":"SUCCEED"}.
        /// </summary>
        public void PostExitMessage(string strInfo, bool bError)
        {
            PublicConfig.gbCloseForm = true;

            JObject jsonData = new JObject();
            jsonData["code"] = 33;
            if (bError)
            {
                jsonData["info"] = strInfo;
                jsonData["retCode"] = "ERROR";
            }
            else
            {
                jsonData["info"] = strInfo;
                jsonData["retCode"] = "SUCCEED";
            }

            // The result is written before the message is posted, so it is already in place when
            // the window's thread handles the close.
            PublicConfig.gstrCapture = JsonConvert.SerializeObject(jsonData);

            PostMessage(PublicConfig.gIntPtrWnd, PublicConfig.WM_WINFORM_CLOSE, new IntPtr(0), new IntPtr(0));
        }

        /// <summary>
        /// Unlike the string overload, info holds the object itself, so it serializes as nested
        /// JSON rather than as a quoted string.
        /// </summary>
        public void PostExitMessage(JObject objData, bool bError)
        {
            PublicConfig.gbCloseForm = true;

            JObject jsonData = new JObject();
            jsonData["code"] = 33;
            if (bError)
            {
                jsonData["info"] = objData;
                jsonData["retCode"] = "ERROR";
            }
            else
            {
                jsonData["info"] = objData;
                jsonData["retCode"] = "SUCCEED";
            }

            PublicConfig.gstrCapture = JsonConvert.SerializeObject(jsonData);

            PostMessage(PublicConfig.gIntPtrWnd, PublicConfig.WM_WINFORM_CLOSE, new IntPtr(0), new IntPtr(0));
        }
        #endregion

        #region 监听配置工具发送过来的指令
        public void FromExecutorToConfigureMessage(string strText)
        {
            // 检查页面加载完成的文档
            PublicConfig.gDownMutex2.WaitOne();
            // Any exception is swallowed and the mutex is still released after the catch, so a
            // failed write does not leave ghtmlDownDoc locked.
            try
            {
                if (PublicConfig.ghtmlDownDoc != null)
                {
                    IHTMLElement htmlElementDown = PublicConfig.ghtmlDownDoc.getElementById("SHI_ZAI_MESSAGE_ELEMENT_IN");
                    if (htmlElementDown != null)
                    {
                        htmlElementDown.innerText = strText;

                        IDOMEvent pDomEvent = PublicConfig.ghtmlDownDoc.createEvent("HTMLEvents");
                        // The event neither bubbles nor is cancelable and is dispatched on the
                        // document itself, where listeners for this event type can read the new
                        // element text.
                        pDomEvent.initEvent(PublicConfig.gstrShiZaiEventIn, false, false);
                        Boolean boolDispatchEvent = PublicConfig.ghtmlDownDoc.dispatchEvent(pDomEvent);

                        PublicConfig.LogTrace(string.Format("Document Configure DispatchEvent {0}", boolDispatchEvent));
                        PublicConfig.LogTrace(string.Format("Document htmlElementDown.innerText {0} \r\nstrText:{1}", htmlElementDown.innerText, strText));
                    }
                }
            }
            catch (System.Exception)
            {
            }
            PublicConfig.gDownMutex2.ReleaseMutex();
        }
        #endregion

        #region 监听执行器或配置工具发送过来的消息
        // 执行器或配置工具过来的信息
        public void FromExecutorToEngineMessage(JObject jsonText)
        {
            PublicConfig.LogTrace(string.Format("Document Execute 1 {0}", jsonText.ToString()));
            try
            {
                // A data value of "injectExecutor" posts nothing. Data that is not a JSON object
                // makes JObject.Parse throw into the outer catch, which reports the raw text as an
                // error.
                if (jsonText["data"].ToString() != "injectExecutor")
                {
                    PublicConfig.LogTrace(string.Format("Document Execute 2 {0}", jsonText.ToString()));
                    JObject executeData = JObject.Parse(jsonText["data"].ToString());
                    //可能超时返回，按照正常退出处理
                    try
                    {
                        JObject jsonData = JObject.Parse(jsonText["data"].ToString());
                        // A missing method or payload throws into the inner catch, which reports
                        // success with the parsed data unless the method is fail.
                        if (jsonData["method"].ToString() == "fail")
                        {
                            // For example, method "fail" with payload ["timeout"] reports
                            // "timeout" as the error info. An empty array reports the whole data
                            // object instead, and a payload that is not an array reaches the inner
                            // catch, still as an error.
                            JArray jsArray = JArray.Parse(jsonData["payload"].ToString());
                            if (jsArray.Count > 0)
                            {
                                PostExitMessage(jsArray[0].ToString(), true);
                            }
                            else
                            {
                                PostExitMessage(executeData, true);
                            }
                        }
                        else
                        {
                            PostExitMessage(executeData, false);
                        }
                    }
                    catch (System.Exception)
                    {
                        bool bFail = executeData["method"] != null && executeData["method"].ToString() == "fail";
                        PostExitMessage(executeData, bFail);
                    }
                }

            }
            catch (System.Exception)
            {
                //返回值错误
                PostExitMessage(jsonText["data"].ToString(), true);
            }
        }
        #endregion

    }
}
