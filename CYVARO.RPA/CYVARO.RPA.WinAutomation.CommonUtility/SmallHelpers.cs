using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using CYVARO.RPA.Logging;
using Newtonsoft.Json;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    public static class ImageHelper
    {
        /// <summary>The bitmap as PNG, Base64-encoded (the image field of the CV/OCR requests).</summary>
        public static string Bitmap2Base64(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }

    public static class EncryptUtils
    {
        /// <summary>The MD5 of the UTF-8 text as 32 lower-case hex digits.</summary>
        public static string MD5Encrypt(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }

    /// <summary>Process-wide values: who and where this client is, and caches shared by plugins.</summary>
    public static class GlobleConfigurations
    {
        public static string ClientUser { get; set; } = Environment.UserName;

        /// <summary>The address of the first active network card that is not loopback.</summary>
        public static string ClientMac { get; set; } = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().ToString()).FirstOrDefault() ?? string.Empty;

        /// <summary>Set by the host that signs this client in.</summary>
        public static string UserToken { get; set; }

        public static string EngineCode { get; set; }

        /// <summary>Process name by window handle, filled by the browser plugins as they inspect.</summary>
        public static Dictionary<IntPtr, string> ElementAPPDic { get; } = new Dictionary<IntPtr, string>();

        /// <summary>The pipe to the Chrome extension that 020's BrowserAutomationClient opens and shares.</summary>
        public static CYVARO.RPA.Plugin.Core.IBrowserConnection ChromeConnection { get; set; }
    }

    /// <summary>Which UI Automation the Windows nodes use. The unnamed zero is UIA3, the default.</summary>
    public enum UIAModeType
    {
        UIA2 = 1,
        ControlView = 2
    }

    /// <summary>Element-search settings, read by Load from the program's appSettings.</summary>
    public static class Configurations
    {
        public class ConfigValues
        {
            /// <summary>How deep a failed match scans below the start; 0 or less turns the scan off.</summary>
            public int SeekDepth { get; set; }

            public bool MatchSiblings { get; set; }

            public bool ErrorScan { get; set; }
        }

        public static UIAModeType UIAMode { get; set; }

        public static ConfigValues Configs { get; private set; } = new ConfigValues();

        /// <summary>Reads the keys UIAMode, SeekDepth, MatchSiblings and ErrorScan; a missing key keeps its default.</summary>
        public static void Load()
        {
            var configs = new ConfigValues
            {
                SeekDepth = ConfigurationHelper.TryReadConfigurationInt("SeekDepth") ?? 0,
                MatchSiblings = bool.TryParse(ConfigurationHelper.TryReadConfiguration("MatchSiblings"), out bool siblings) && siblings,
                ErrorScan = bool.TryParse(ConfigurationHelper.TryReadConfiguration("ErrorScan"), out bool errorScan) && errorScan
            };
            if (Enum.TryParse(ConfigurationHelper.TryReadConfiguration("UIAMode"), out UIAModeType mode))
            {
                UIAMode = mode;
            }
            Configs = configs;
        }
    }

    /// <summary>
    /// Reads a selector's "accurate" flag from a JSON bool or the strings "true"/"false", and writes
    /// it as the string form the Props record holds.
    /// </summary>
    public class BoolConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(bool);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value != null && Convert.ToBoolean(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((bool)value ? "true" : "false");
        }
    }

    /// <summary>A JSON array of one value or of a list's items (the reply form of option reads).</summary>
    public class JsonArrayClass : List<object>
    {
        public JsonArrayClass(object value)
        {
            Add(value);
        }

        public JsonArrayClass(IList values)
        {
            AddRange(values.Cast<object>());
        }
    }

    /// <summary>Named by 019's ZExplorerAction in a <c>using static</c>; no member of it is called.</summary>
    public static class VarExtractor
    {
    }

    /// <summary>Conversions the parts call on strings, numbers and rectangles.</summary>
    public static class CommonExtensions
    {
        private static readonly Random random = new Random();

        /// <summary>The text converted to T, e.g. "true".As&lt;bool&gt;().</summary>
        public static T As<T>(this string value) => (T)Convert.ChangeType(value, typeof(T));

        /// <summary>A random point inside the rectangle.</summary>
        public static Point GetRandomPoint(this Rectangle rect)
        {
            lock (random)
            {
                return new Point(random.Next(rect.Left, Math.Max(rect.Left + 1, rect.Right)), random.Next(rect.Top, Math.Max(rect.Top + 1, rect.Bottom)));
            }
        }
    }
}
