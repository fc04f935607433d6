/*
 * Shows the parameter configuration window modally from any calling thread and returns the edited
 * JSON as a string, blocking the caller until the window closes.
 */
using System.Threading;

namespace RobotLiteControls
{
    public class LiteSdk
    {
        //用于线程同步
        AutoResetEvent eventReset;

        
            
        public LiteSdk()
        {
            eventReset = new AutoResetEvent(false);
            
        }
        public string GetConfig(string defaultParametersJson,string folderPath,string title="")
        {
            string result = string.Empty;
           
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace(string.Format("入参1：{0},入参2：{1}", defaultParametersJson, folderPath));

            Thread thread = new Thread(() =>
            {
                
                ConfigSetWnd config = new ConfigSetWnd(defaultParametersJson,folderPath,title);
                // ShowDialog returns a nullable bool, so only an explicit true keeps the window's
                // output.
                if (config.ShowDialog()==true)
                {
                    result = config.outJson;
                }
                else
                {
                    result = defaultParametersJson; //取消 原样返回
                }

                eventReset.Set();

            });
            // WPF windows need a single-threaded apartment, so the dialog runs on its own STA
            // thread rather than the caller's.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            // The thread signals only after result is assigned, and the AutoResetEvent resets
            // itself after releasing the wait, ready for the next call.
            eventReset.WaitOne();

            return result;
        }
    }
}
