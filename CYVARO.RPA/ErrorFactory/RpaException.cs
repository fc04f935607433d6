using CYVARO.RPA.WinAutomation.CommonUtility;

namespace ErrorFactory
{
    /// <summary>
    /// The error 029's PipeServiceWraper raises under this namespace when the Java process gives no reply:
    /// an RPAException of the given kind.
    /// </summary>
    public class RpaException : RPAException
    {
        public RpaException(eErrorMessageType errorMessageType)
            : base(errorMessageType)
        {
        }
    }
}
