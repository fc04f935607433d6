using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace AutomationErrors
{
    /// <summary>
    /// The automation error that 009 raises and catches under this namespace: an AutomationException.
    /// </summary>
    public class AutomationErrorException : AutomationException
    {
        public AutomationErrorException(eErrorMessageType errorMessageType, Exception innerException = null)
            : base(errorMessageType, innerException)
        {
        }

        public AutomationErrorException(eErrorMessageType errorMessageType, eComponentType componentType, Exception innerException = null)
            : base(errorMessageType, componentType, innerException)
        {
        }
    }
}
