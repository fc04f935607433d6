using System;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>无界面操作（NonVisualExcel）的错误。</summary>
    public class WinAutoOperationException : Exception
    {
        public WinAutoOperationException(string message) : base(message) { }
    }

    /// <summary>界面操作（VisualExcel）查找工作表或区域的错误。</summary>
    public class PluginInvalidOperationException : Exception
    {
        public PluginInvalidOperationException(string message) : base(message) { }
    }

    /// <summary>
    /// These exception types take only a message; no constructor accepts an inner exception, so
    /// wrapping code has to copy the cause into the text.
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message) : base(message) { }
    }

    public class PluginException : Exception
    {
        public PluginException(string message) : base(message) { }
    }
}

namespace CYVARO.RPA.Driver.Bot.Exceptions
{
    public class RobotException : Exception
    {
        public RobotException(string message) : base(message) { }
    }
}
