using System.Diagnostics;
using System.Threading;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.TestPlugin
{
    /// <summary>
    /// A test package's entry class: what the loader runs when the tests drive the plugin chain.
    /// </summary>
    public class TestSdk
    {
        public string Echo(string text)
        {
            return text;
        }

        public string Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            return "slept";
        }

        /// <summary>
        /// The token the loader was given (SetSharedVariable).
        /// </summary>
        public string UserToken()
        {
            return GlobleConfigurations.UserToken;
        }

        public int ProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }
    }
}
