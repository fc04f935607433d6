/*
 * Creates a new ConfigDataCaptureImp for each call and forwards to its configuration or rule-based
 * capture start, returning that result.
 */
namespace CYVARO.RPA.DataCapture
{
    class ConfigDataCapture
    {
        public bool StartDataConfig()
        {
            ConfigDataCaptureImp objImp = new ConfigDataCaptureImp();
            return objImp.StartConfig();
        }

        public bool StartDataCapture(string strRule)
        {
            ConfigDataCaptureImp objImp = new ConfigDataCaptureImp();
            return objImp.StartCapture(strRule);
        }
    }
}
