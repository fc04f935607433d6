using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.SAP
{
    /// <summary>The failure 015's SapGuiNode raises: an RPAException of the SAP GUI with the error type it names.</summary>
    public class SapOperationException : RPAException
    {
        public SapOperationException(eErrorMessageType errorMessageType)
            : base(eGuiType.SAP, errorMessageType)
        {
        }

        public SapOperationException(eErrorMessageType errorMessageType, Exception innerException)
            : base(eGuiType.SAP, errorMessageType, default(eComponentType), innerException)
        {
        }
    }
}
