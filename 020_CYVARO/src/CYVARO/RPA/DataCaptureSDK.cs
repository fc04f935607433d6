namespace CYVARO.RPA
{
    using System;
	using Newtonsoft.Json.Linq;
    using UiAutomation.Nodes;

	public class DataCaptureSDK
	{
        /// <summary>
        /// 通过启动浏览器，通过被采集端JS注入，完成后返回采集规则数据。
        /// </summary>
        public string StartConfig(string strJSFile, string strlistDesc, string strUrl = "www.baidu.com", string browserType = "chrome")
        {
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace("capture by" + browserType);

            var configObj = new JObject();

            try
            {  
                // The match is exact and case-sensitive. Only "ie" goes to the IE capture form
                // (CaptureInterface); every other browser goes through AutomationGuiNode, and on that
                // path the URL and list description are ignored.
                if (browserType != "ie")
                { 
                    return AutomationGuiNode.GetCaptureJSON(strJSFile);
                }
 
                return CYVARO.RPA.DataCapture.CaptureInterface.StartConfig(strJSFile, strlistDesc, strUrl);
            }
            catch (WinAutomation.CommonUtility.RPAException ex)
            {
                configObj["Status"] = "-1";
                configObj["ErrInfo"] = ex.Message;
                return configObj.ToString();
            }
        }

        /// <summary>
        /// 通过启动浏览器，通过被采集端JS注入，完成后返回采集规则数据。
        /// </summary>
        public string StartCapture(string strRule, string strJSFile, string strUrl = "www.baidu.com", string browserType = "chrome")
        {
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace("capture by" + browserType);

            var configObj = new JObject();

            try
            {  
                // Same routing as StartConfig. On the AutomationGuiNode path strJSFile and strUrl are
                // not used.
                if (browserType != "ie")
                { 
                    return AutomationGuiNode.QuerySelectorValue(strRule);
                }
 
                return CYVARO.RPA.DataCapture.CaptureInterface.StartCapture(strRule, strJSFile, strUrl);
            }
            catch (WinAutomation.CommonUtility.RPAException ex)
            {
                configObj["Status"] = "-1";
                configObj["ErrInfo"] = ex.Message;
                return configObj.ToString();
            }
        }
    }
}
