using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>JSON reading and writing through Newtonsoft.Json.</summary>
    public static class JsonHelper
    {
        /// <summary>Serializes without indentation (the form sent over pipes and HTTP).</summary>
        public static string JsonByNewtonJson(this object obj) => JsonConvert.SerializeObject(obj);

        /// <summary>Parses any JSON text into a JToken (JObject, JArray or JValue).</summary>
        public static JToken JsonDesByNewtonJson(string json) => JsonConvert.DeserializeObject<JToken>(json);

        public static T JsonDesByNewtonJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>Serializes with indentation.</summary>
        public static string ToJson(this object obj) => JsonConvert.SerializeObject(obj, Formatting.Indented);

        public static string ToJsonNoneFormating(object obj) => JsonConvert.SerializeObject(obj, Formatting.None);

        /// <summary>JSON text read as T; any other object is converted to T through its JSON form.</summary>
        public static T ToObject<T>(this object obj) => JsonConvert.DeserializeObject<T>(obj as string ?? JsonConvert.SerializeObject(obj));

        public static string SerializeObject(object obj) => JsonConvert.SerializeObject(obj);
    }
}
