using System;
using CYVARO.RPA.Core.IPCExtension;
using CYVARO.RPA.Core.IPCExtension.Message;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json;

namespace CYVARO.RPA.PluginProcess.IPC
{
    /// <summary>
    /// Calls to the parent process, on the pipe cached as "ParentPipeName".
    /// </summary>
    public class IPCRequestWraper
    {
        private const int SendTimeout = 10000;

        /// <summary>
        /// Reports this process's status to the parent (action PluginServicesStatus, data
        /// {"TerminalType":0,"Data":{"Status":status}}); returns the parent's answer, or the error.
        /// </summary>
        public string UpdateIPCStartedStatus(int status)
        {
            try
            {
                var data = JsonConvert.SerializeObject(new { TerminalType = 0, Data = new IPCStatusMessage { Status = status } });
                return IPCClient.SendBy("ParentPipeName", "PluginServicesStatus", data, SendTimeout)?.Result;
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("同步IPC启动状态失败", ex);
                return ex.Message;
            }
        }
    }
}
