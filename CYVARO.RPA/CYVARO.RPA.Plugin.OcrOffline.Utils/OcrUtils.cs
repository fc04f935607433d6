using System;
using System.Drawing;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.OcrOffline.Utils
{
    /// <summary>An image region sent for table recognition: the picture as Base64 and the region's corners.</summary>
    public class ImageData
    {
        public string Base64 { get; set; }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }
    }

    /// <summary>An ImageData with the table algorithm settings the service is to use.</summary>
    public class ImageDataEx : ImageData
    {
        public string TableAlgInfo { get; set; }
    }

    public static class ResponseChecker
    {
        /// <summary>True when the text is a JSON object or array; else false with the reason in error.</summary>
        public static bool IsJson(string text, ref string error)
        {
            try
            {
                JToken token = JToken.Parse(text ?? string.Empty);
                if (token.Type == JTokenType.Object || token.Type == JTokenType.Array)
                {
                    return true;
                }
                error = "not an object or array: " + token.Type;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return false;
        }
    }

    public static class OcrTableError
    {
        /// <summary>A failed reply (status 0) whose message names the OCR activity, the error kind and the text.</summary>
        public static JMessage GetErrMessage(eErrorMessageType errorMessageType, string message)
        {
            return new JMessage
            {
                status = 0,
                message = new RPAException(errorMessageType, eComponentType.OCR识别, string.IsNullOrEmpty(message) ? null : message).ErrorMessage
            };
        }
    }
}
