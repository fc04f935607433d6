using CYVARO.RPA.WinAutomation.CommonUtility;
using System;

namespace CYVARO.RPA.Plugin.Sogou
{
    /// <summary>
    /// The Sogou plugin's error, as 020's ElementException is the web element's: every constructor
    /// reports eGuiType.Sogou to the base exception.
    /// </summary>
    class SogouException : RPAException
    {
        internal SogouException(eErrorMessageType eErrorType) : base(eGuiType.Sogou, eErrorType)
        {
        }

        internal SogouException(eErrorMessageType eErrorType, eComponentType eComponent) : base(eGuiType.Sogou, eErrorType, eComponent)
        {
        }

        /// <summary>
        /// Without an explicit component, the component is recorded as eComponentType.Library.
        /// </summary>
        internal SogouException(eErrorMessageType eErrorType, Exception oEx) : base(eGuiType.Sogou, eErrorType, eComponentType.Library, oEx)
        {
        }

        internal SogouException(eErrorMessageType eErrorType, eComponentType eComponent, Exception oEx) : base(eGuiType.Sogou, eErrorType, eComponent, oEx)
        {
        }
    }
}
