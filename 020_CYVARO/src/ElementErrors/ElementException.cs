/*
 * Exception for element errors. Every constructor with arguments passes eGuiType.WEB to
 * RPAException. They differ in whether an error code or a message type identifies the error, and
 * in whether a component and an inner exception are given.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;

namespace ElementErrors
{
    class ElementException : RPAException
    {
        public ElementException()
        {
        }

        internal ElementException(int nErrorCode, eComponentType eComponentType) : base(eGuiType.WEB, nErrorCode, eComponentType)
        {
        }

        internal ElementException(eErrorMessageType eErrorType) : base(eGuiType.WEB, eErrorType)
        {
        }

        internal ElementException(eErrorMessageType eErrorType, eComponentType eComponent) : base(eGuiType.WEB, eErrorType, eComponent)
        {
        }

        /// <summary>
        /// When no component is passed, the component is recorded as eComponentType.Library.
        /// </summary>
        internal ElementException(eErrorMessageType eErrorType, Exception oEx) : base(eGuiType.WEB, eErrorType, eComponentType.Library, oEx)
        {
        }

        internal ElementException(int nErrorCode, eComponentType eComponentType, Exception oEx) : base(eGuiType.WEB, nErrorCode, eComponentType, oEx)
        {
        }

        internal ElementException(eErrorMessageType eErrorType, eComponentType eComponent, Exception oEx) : base(eGuiType.WEB, eErrorType, eComponent, oEx)
        {
        }
    }
}
