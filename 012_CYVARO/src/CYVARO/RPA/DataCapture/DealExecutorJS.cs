using System;
using System.IO;
using MSHTML;

namespace CYVARO.RPA.DataCapture
{
    /// <summary>
    /// Runs the executor script (gstrJSFileName) in the target page in IE, listens to it, and starts it in
    /// mode 1 (configure rules) or 0 (capture with the form's rule).
    /// </summary>
    class DealExecutorJS
    {
        public void IEExecutorJS(int nMode)
        {
            PublicConfig.gbExecBeginAnd = 1;
            try
            {
                HTMLDocument document = PublicConfig.ghtmlUpDoc;
                string strJS = File.ReadAllText(PublicConfig.gstrJSFileName);
                document.parentWindow.execScript(strJS, "JavaScript");

                PublicConfig.gdocEventListenerUp = new DocumentEventListenerUp();
                document.addEventListener(PublicConfig.gstrElleTorEventOut, PublicConfig.gdocEventListenerUp, false);

                new TransferEngineMessage().FromEngineToExecutorMessageByStart(nMode);
            }
            catch (Exception ex)
            {
                PublicConfig.LogTrace(string.Format("IEExecutorJS {0}", ex));
                PublicConfig.ReturnErrorInfo(string.Format("采集页脚本执行有误:{0}", ex.Message), Convert.ToInt32(EMDataCaptureLogMessageType.MD_DATA_CAPTURE_EXCEPTION));
            }
            finally
            {
                PublicConfig.gbExecBeginAnd = 0;
            }
        }
    }
}
