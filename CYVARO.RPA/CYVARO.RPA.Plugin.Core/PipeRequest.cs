using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>One command to the browser side, e.g. "tabs.query" with its parameters.</summary>
    [Serializable]
    public class PipeRequest
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("params")]
        public JObject Params { get; set; }
    }
}
