/*
 * Reports browser plugin errors. Every constructor except the parameterless one passes
 * eGuiType.BROWSER to RPAException, along with the message id given as an int or an
 * eErrorMessageType. When no component type is given, default(eComponentType) is used, and the
 * inner exception is null unless one is supplied.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;

namespace ErrorHandling
{
    internal class PluginException : RPAException
    {
        public PluginException()
        {
        }

        internal PluginException(int msgId, eComponentType cpt) : base(eGuiType.BROWSER, msgId, cpt, null)
        {
        }
        internal PluginException(eErrorMessageType msgId) : base(eGuiType.BROWSER, msgId, default(eComponentType), null)
        {
        }

        internal PluginException(eErrorMessageType msgId, eComponentType cpt) : base(eGuiType.BROWSER, msgId, cpt, null)
        {
        }

        internal PluginException(eErrorMessageType msgId, Exception inner) : base(eGuiType.BROWSER, msgId, default(eComponentType), inner)
        {
        }

        internal PluginException(int msgId, eComponentType cpt, Exception inner) : base(eGuiType.BROWSER, msgId, cpt, inner)
        {
        }

        internal PluginException(eErrorMessageType msgId, eComponentType cpt, Exception inner) : base(eGuiType.BROWSER, msgId, cpt, inner)
        {
        }
    }
}
