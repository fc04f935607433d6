using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// The Edge plugin's error, written as 020's Errors/CommandException is: every constructor tags
    /// the error as eGuiType.Edge; without a component type, default(eComponentType) is passed.
    /// </summary>
    internal class EdgeException : RPAException
    {
        internal EdgeException(eErrorMessageType messageType)
            : base(eGuiType.Edge, messageType, default(eComponentType), null)
        {
        }

        internal EdgeException(eErrorMessageType messageType, eComponentType componentType)
            : base(eGuiType.Edge, messageType, componentType, null)
        {
        }

        internal EdgeException(eErrorMessageType messageType, Exception innerException)
            : base(eGuiType.Edge, messageType, default(eComponentType), innerException)
        {
        }

        internal EdgeException(eErrorMessageType messageType, eComponentType componentType, Exception innerException)
            : base(eGuiType.Edge, messageType, componentType, innerException)
        {
        }
    }
}
