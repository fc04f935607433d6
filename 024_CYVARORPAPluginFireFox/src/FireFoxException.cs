using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.FireFox
{
    /// <summary>
    /// The FireFox plugin's error, written as 020's Errors/CommandException is: every constructor
    /// tags the error as eGuiType.FireFox; without a component type, default(eComponentType) is passed.
    /// </summary>
    internal class FireFoxException : RPAException
    {
        internal FireFoxException(eErrorMessageType messageType)
            : base(eGuiType.FireFox, messageType, default(eComponentType), null)
        {
        }

        internal FireFoxException(eErrorMessageType messageType, eComponentType componentType)
            : base(eGuiType.FireFox, messageType, componentType, null)
        {
        }

        internal FireFoxException(eErrorMessageType messageType, Exception innerException)
            : base(eGuiType.FireFox, messageType, default(eComponentType), innerException)
        {
        }

        internal FireFoxException(eErrorMessageType messageType, eComponentType componentType, Exception innerException)
            : base(eGuiType.FireFox, messageType, componentType, innerException)
        {
        }
    }
}
