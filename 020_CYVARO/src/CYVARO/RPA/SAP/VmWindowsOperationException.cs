using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.SAP
{
    /// <summary>The failure 020's SapGuiNode raises: an RPAException of the SAP GUI with the error type it names.</summary>
    public class VmWindowsOperationException : RPAException
    {
        public VmWindowsOperationException(eErrorMessageType errorMessageType)
            : base(eGuiType.SAP, errorMessageType)
        {
        }

        public VmWindowsOperationException(eErrorMessageType errorMessageType, Exception innerException)
            : base(eGuiType.SAP, errorMessageType, default(eComponentType), innerException)
        {
        }
    }
}
