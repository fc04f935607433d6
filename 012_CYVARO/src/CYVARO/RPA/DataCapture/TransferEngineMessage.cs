using System;
using MSHTML;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.DataCapture
{
    /// <summary>
    /// Messages from the engine (this side) to the two pages, each a {"method", "payload"} object: the
    /// configure page gets them through TransferExecutorMessage, the executor page in IE the same way
    /// (SHI_ZAI_MESSAGE_ELEMENT_IN, then the gstrShiZaiEventIn event).
    /// </summary>
    class TransferEngineMessage
    {
        private static string BuildMessage(string strMethod, JToken payload)
        {
            JObject message = new JObject();
            message["method"] = strMethod;
            message["payload"] = payload;
            return message.ToString();
        }

        // 配置：把列表描述交给配置页
        public void FromEngineToConfigureMessageByRules()
        {
            new TransferExecutorMessage().FromExecutorToConfigureMessage(BuildMessage("config", PublicConfig.gstrListDesc));
        }

        // 采集：把采集规则交给配置页
        public void FromEngineToConfigureMessageBySetConfig()
        {
            new TransferExecutorMessage().FromExecutorToConfigureMessage(BuildMessage("capture", PublicConfig.gformCapture._strRule));
        }

        // 启动执行器：1 配置，0 采集
        public void FromEngineToExecutorMessageByStart(int nMode)
        {
            JObject payload = new JObject();
            payload["mode"] = nMode;
            payload["rule"] = PublicConfig.gformCapture?._strRule;
            SendToExecutor(PublicConfig.ghtmlUpDoc, BuildMessage("start", payload));
        }

        // 配置页发给执行器的消息原样转交
        public void FromConfigureToExecutorMessage(string strText)
        {
            SendToExecutor(PublicConfig.ghtmlUpDoc, strText);
        }

        // 采集结束：把浏览器交还给用户（页面的监听已经移除，按窗口句柄重新取文档）
        public void IEFromEngineToExecutorMessageByStartBrowser()
        {
            IHTMLDocument2 document;
            if (PublicConfig.GetDocumentFromWindow(PublicConfig.gIntPtrDoc, out document))
            {
                SendToExecutor(document as HTMLDocument, BuildMessage("startBrowser", ""));
            }
        }

        private void SendToExecutor(HTMLDocument document, string strText)
        {
            try
            {
                if (document != null)
                {
                    IHTMLElement htmlElementUp = document.getElementById("SHI_ZAI_MESSAGE_ELEMENT_IN");
                    if (htmlElementUp != null)
                    {
                        htmlElementUp.innerText = strText;
                        IDOMEvent pDomEvent = document.createEvent("HTMLEvents");
                        pDomEvent.initEvent(PublicConfig.gstrShiZaiEventIn, false, false);
                        bool boolDispatchEvent = document.dispatchEvent(pDomEvent);
                        PublicConfig.LogTrace(string.Format("Document Executor DispatchEvent {0} strText:{1}", boolDispatchEvent, strText));
                    }
                }
            }
            catch (Exception ex)
            {
                PublicConfig.LogTrace(string.Format("Document Executor DispatchEvent error {0}", ex.Message));
            }
        }
    }
}
