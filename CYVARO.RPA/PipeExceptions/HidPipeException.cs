using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace PipeExceptions
{
    /// <summary>
    /// The failure UIANode and 020's SapGuiNode raise for an element operation: an RPAException
    /// with the error type it names.
    /// </summary>
    public class HidPipeException : RPAException
    {
        public HidPipeException(eErrorMessageType errorMessageType) : base(errorMessageType)
        {
        }

        public HidPipeException(eErrorMessageType errorMessageType, Exception innerException) : base(errorMessageType, default(eComponentType), innerException)
        {
        }
    }
}
