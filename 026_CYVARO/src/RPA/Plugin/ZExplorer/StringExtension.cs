/*
 * String extension helpers that parse JSON request text into Json.NET objects and into the tab id
 * and element id pair used to address elements, plus a per-character hex escape and a file append
 * helper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    public static class StringExtension
    {

        public static JToken ParseJToken(this string token)
        {
            return JToken.Parse(token);
        }

        public static JObject ParseJObject(this string param) {
            return JObject.Parse(param);
        }

        /// <summary>
        /// Takes TabId from tabId and builds the UniqueId from elementId.
        /// </summary>
        public static IPC.UniqueId ParseUniqueId(this string param)
        {
            var tmp = ParseElement(param);
            return new IPC.UniqueId(tmp.Item2) {TabId = tmp.Item1 };
        }

        /// <summary>
        /// Each UTF-16 char becomes "//u" plus its high byte then its low byte in hex, e.g. 'A' is
        /// encoded as bytes 41 00 and becomes //u0041.
        /// </summary>
        public static string ToUnicode(this string s)
        {
            char[] charbuf = s.ToCharArray();
            byte[] buffer;
            StringBuilder strb = new StringBuilder();
            for (int i = 0; i < charbuf.Length; i++)
            {
                buffer = Encoding.Unicode.GetBytes(charbuf[i].ToString());
                strb.Append(string.Format("//u{0:X2}{1:X2}", buffer[1], buffer[0]));
            }
            return strb.ToString();
        }

        /// <summary>
        /// If reading elementId throws, the element id stays empty and only the tab id is used.
        /// </summary>
        public static Tuple<int, String> ParseElement(this string token) {
            var p = ParseJObject(token);
            int tabId = p.Value<int>("tabId");
            string senderId = "";
            try
            {
                senderId = p.Value<string>("elementId");
            }
            catch (Exception ex)
            {
            }

            return new Tuple<int, string>(tabId,senderId);
        }

        /// <summary>
        /// Appends the content plus a newline to a fixed log file.
        /// </summary>
        public static void PrintToDesktop(this string content)
        {
            File.AppendAllText(@"c:\\users\jdoe\desktop\temp.log", content + "\n");
        }

    }
}
