using System.IO;

namespace TelleBex.Utils
{
    /// <summary>
    /// Reached through GetInstance, so one logger serves the process.
    /// </summary>
    public class LogHelper : SingleInstance<LogHelper>
    {

        private string LogDirPath { get; set; }
        bool bSetPath = false;
        public ConfigFileHelper  CConfigFileHelper { get; set; }

        public void Init(string _DirPath)
        {
            // Each Init replaces the config helper.
            CConfigFileHelper = new ConfigFileHelper();
            if (string.IsNullOrEmpty(_DirPath))
            {
                // An empty path leaves LogDirPath as it was.
                bSetPath = false;
            }
            else
            {
                // Logs go to a "log" subfolder: "data" becomes "data\log" on Windows.
                LogDirPath = Path.Combine(_DirPath,"log");
                bSetPath = true;
                
            }            
        }

        public void PrintLog(string strContent, string MsgType = "Error")
        {          

        }       
    }
}
