using System;
using NLog;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// The product's logger: every part writes through NLogger.Default, which hands each line to NLog
    /// (targets and levels come from the NLog configuration of the running program).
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

        public void Trace(object message) => _logger.Trace(message);

        public void Trace(string message, Exception ex) => _logger.Trace(ex, message);

        public void Info(object message) => _logger.Info(message);

        public void Info(string message, Exception ex) => _logger.Info(ex, message);

        public void InfoFormat(string format, params object[] args) => _logger.Info(format, args);

        public void Warn(object message) => _logger.Warn(message);

        public void Warn(string message, Exception ex) => _logger.Warn(ex, message);

        public void Error(object message) => _logger.Error(message);

        public void Error(string message, Exception ex) => _logger.Error(ex, message);
    }

    /// <summary>Static shortcut some files use for error lines; writes through NLogger.Default.</summary>
    public static class Log
    {
        public static void Error(string message) => NLogger.Default.Error(message);
    }
}
