using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.Edge
{
    /// <summary>
    /// The Edge plugin's error, written as 020's Errors/CommandException is: every constructor tags
    /// the error with the node's kind (EdgeNode.BrowserGuiType: Edge, or GUI360se where 021 builds
    /// this file); without a component type, default(eComponentType) is passed.
    /// </summary>
    internal class EdgeException : RPAException
    {
        internal EdgeException(eErrorMessageType messageType)
            : base(EdgeNode.BrowserGuiType, messageType, default(eComponentType), null)
        {
        }

        internal EdgeException(eErrorMessageType messageType, eComponentType componentType)
            : base(EdgeNode.BrowserGuiType, messageType, componentType, null)
        {
        }

        internal EdgeException(eErrorMessageType messageType, Exception innerException)
            : base(EdgeNode.BrowserGuiType, messageType, default(eComponentType), innerException)
        {
        }

        internal EdgeException(eErrorMessageType messageType, eComponentType componentType, Exception innerException)
            : base(EdgeNode.BrowserGuiType, messageType, componentType, innerException)
        {
        }
    }
}
