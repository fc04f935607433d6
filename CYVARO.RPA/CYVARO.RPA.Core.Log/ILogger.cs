using System;

namespace CYVARO.RPA.Core.Log
{
    /// <summary>
    /// The core server's logger, handed to the providers; memberName and sourceFilePath come from
    /// RpaLogUtils at the call.
    /// </summary>
    public interface ILogger
    {
        void LogTrace(string message, string memberName = "", string sourceFilePath = "");
        void LogDebug(string message, string memberName = "", string sourceFilePath = "");
        void LogInfo(string message, string memberName = "", string sourceFilePath = "");
        void LogWarning(string message, string memberName = "", string sourceFilePath = "");
        void LogWarning(string message, Exception exception, string memberName = "", string sourceFilePath = "");
        void LogError(string message, string memberName = "", string sourceFilePath = "");
        void LogError(string message, Exception exception, string memberName = "", string sourceFilePath = "");
        void LogError(Exception exception, string memberName = "", string sourceFilePath = "");
    }
}
