using System;
using NLog;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// The product's logger: every part writes through NLogger.Default, which hands each line to NLog
    /// (targets and levels come from the NLog configuration of the running program). Callers may name
    /// the line logMessage (005 EdgeAction).
    /// </summary>
    public class NLogger
    {
        private static readonly NLogger _default = new NLogger(LogManager.GetLogger("Default"));

        private readonly Logger _logger;

        private NLogger(Logger logger)
        {
            _logger = logger;
        }

        public static NLogger Default => _default;

        public void Trace(object logMessage) => _logger.Trace(logMessage);

        public void Trace(string message, Exception ex) => _logger.Trace(ex, message);

        public void Info(object logMessage) => _logger.Info(logMessage);

        public void Info(string message, Exception ex) => _logger.Info(ex, message);

        public void InfoFormat(string format, params object[] args) => _logger.Info(format, args);

        public void Warn(object logMessage) => _logger.Warn(logMessage);

        public void Warn(string message, Exception ex) => _logger.Warn(ex, message);

        public void Error(object logMessage) => _logger.Error(logMessage);

        public void Error(string message, Exception ex) => _logger.Error(ex, message);
    }

    /// <summary>Static shortcut some files use for error lines; writes through NLogger.Default.</summary>
    public static class Log
    {
        public static void Error(string message) => NLogger.Default.Error(message);
    }
}
