/*
 * Carries element-command failures as an RPAException. Every constructor except the parameterless
 * one passes eGuiType.JAVAOBJ to the base, and they differ only in taking a numeric code or an
 * eErrorMessageType, plus an optional component type and inner exception.
 */
using System;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace Errors
{
    internal class CommandException : RPAException
    {
        /// <summary>
        /// Relies on the base's parameterless constructor, so no eGuiType.JAVAOBJ is passed.
        /// </summary>
        public CommandException()
        {
        }

        internal CommandException(int code, eComponentType componentType)
            : base(eGuiType.JAVAOBJ, code, componentType, null)
        {
        }

        /// <summary>
        /// With no component type given, default(eComponentType), the enum's zero value, is passed,
        /// and the inner exception is null.
        /// </summary>
        internal CommandException(eErrorMessageType messageType)
            : base(eGuiType.JAVAOBJ, messageType, default(eComponentType), null)
        {
        }

        internal CommandException(eErrorMessageType messageType, eComponentType componentType)
            : base(eGuiType.JAVAOBJ, messageType, componentType, null)
        {
        }

        internal CommandException(eErrorMessageType messageType, Exception innerException)
            : base(eGuiType.JAVAOBJ, messageType, default(eComponentType), innerException)
        {
        }

        internal CommandException(int code, eComponentType componentType, Exception innerException)
            : base(eGuiType.JAVAOBJ, code, componentType, innerException)
        {
        }

        internal CommandException(eErrorMessageType messageType, eComponentType componentType, Exception innerException)
            : base(eGuiType.JAVAOBJ, messageType, componentType, innerException)
        {
        }
    }
}
