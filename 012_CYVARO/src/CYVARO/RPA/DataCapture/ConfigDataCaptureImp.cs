/*
 * Both starts launch the non-blocking IE window check, then run DealExecutorJS.IEExecutorJS with 1
 * for configuration and 0 for capture, and return true.
 */
namespace CYVARO.RPA.DataCapture
{
    class ConfigDataCaptureImp
    {
        public bool StartConfig()
        {
            CheckIEWeb objCheckIEWeb = new CheckIEWeb();
            objCheckIEWeb.CheckExistIETab();

            DealExecutorJS objDealExecutorJS = new DealExecutorJS();
            objDealExecutorJS.IEExecutorJS(1);
            return true;
        }

        public bool StartCapture(string strRule)
        {
            CheckIEWeb objCheckIEWeb = new CheckIEWeb();
            objCheckIEWeb.CheckExistIETab();

            DealExecutorJS objDealExecutorJS = new DealExecutorJS();
            objDealExecutorJS.IEExecutorJS(0);
            return true;
        }
    }
}
