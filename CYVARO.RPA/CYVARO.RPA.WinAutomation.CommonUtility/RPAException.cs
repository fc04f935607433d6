using System;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// The error every part throws for a failed activity: what went wrong (ErrorMessageType), in which
    /// activity (ComponentType, which callers may set afterwards so the message names their activity)
    /// and in which kind of GUI (GuiType). CustomMessage carries the text a caller passes along.
    /// </summary>
    public class RPAException : Exception
    {
        public RPAException()
        {
        }

        /// <summary>An error told only by its text (Message and CustomMessage).</summary>
        public RPAException(string message)
            : base(message)
        {
            CustomMessage = message;
        }

        public RPAException(eErrorMessageType errorMessageType, eComponentType componentType = default(eComponentType), Exception innerException = null)
            : this(default(eGuiType), errorMessageType, componentType, null, innerException)
        {
        }

        public RPAException(eErrorMessageType errorMessageType, string customMessage)
            : this(default(eGuiType), errorMessageType, default(eComponentType), customMessage, null)
        {
        }

        public RPAException(eErrorMessageType errorMessageType, eComponentType componentType, string customMessage)
            : this(default(eGuiType), errorMessageType, componentType, customMessage, null)
        {
        }

        public RPAException(eGuiType guiType, eErrorMessageType errorMessageType, eComponentType componentType = default(eComponentType), Exception innerException = null)
            : this(guiType, errorMessageType, componentType, null, innerException)
        {
        }

        /// <summary>For callers holding only a numeric error code.</summary>
        public RPAException(eGuiType guiType, int errorCode, eComponentType componentType, Exception innerException = null)
            : this(guiType, (eErrorMessageType)errorCode, componentType, null, innerException)
        {
        }

        private RPAException(eGuiType guiType, eErrorMessageType errorMessageType, eComponentType componentType, string customMessage, Exception innerException)
            : base(Describe(componentType, errorMessageType, customMessage ?? innerException?.Message), innerException)
        {
            GuiType = guiType;
            ErrorMessageType = errorMessageType;
            ComponentType = componentType;
            CustomMessage = customMessage;
        }

        public eGuiType GuiType { get; set; }

        public eErrorMessageType ErrorMessageType { get; set; }

        public eComponentType ComponentType { get; set; }

        public string CustomMessage { get; set; }

        /// <summary>The activity, the error kind and the caller's text (else the inner error's), as they are now.</summary>
        public string ErrorMessage => Describe(ComponentType, ErrorMessageType, CustomMessage ?? InnerException?.Message);

        private static string Describe(eComponentType componentType, eErrorMessageType errorMessageType, string detail)
        {
            string text = componentType + ": " + errorMessageType;
            return string.IsNullOrEmpty(detail) ? text : text + ", " + detail;
        }
    }

    /// <summary>An RPAException raised by an automation library (IE, Java).</summary>
    public class AutomationException : RPAException
    {
        public AutomationException()
        {
        }

        public AutomationException(eErrorMessageType errorMessageType, eComponentType componentType = default(eComponentType), Exception innerException = null)
            : base(errorMessageType, componentType, innerException)
        {
        }

        public AutomationException(eErrorMessageType errorMessageType, Exception innerException)
            : base(errorMessageType, default(eComponentType), innerException)
        {
        }
    }

    /// <summary>An error whose whole text is the caller's message.</summary>
    public class CustomException : Exception
    {
        public CustomException(string message)
            : base(message)
        {
        }
    }
}
