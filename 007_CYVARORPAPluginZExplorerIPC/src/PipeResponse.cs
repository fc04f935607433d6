/*
 * Reply envelope types serialized with Newtonsoft.Json: PipeResponse holds a code, a status and a
 * PipeResult, which in turn holds the JSON content and an RPCResponseError. The constructors
 * create the nested result and error objects, so a new response can be filled in without null
 * checks. The second namespace holds plain shapes for script replies, including a cross-domain
 * reply that points to a next frame.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

// PipeResponse is the one reply class of every browser connection (Plugin.Core) and of the
// ZExplorer IPC; its content is a JSON token, as the plugins read it (Value<T>, ["key"], First).
namespace CYVARO.RPA.Plugin.Core
{
    [Serializable]
    public class PipeResponse : MarshalByRefObject
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("result")]
        public PipeResult Result { get; set; }

        public PipeResponse()
        {
            Result = new PipeResult();
        }

        public override string ToString()
        {
            // Nulls are kept by default, so a fresh instance serializes as
            // {"code":0,"status":null,"result":{"content":null,"error":{"code":0,"message":null}}}.
            return JsonConvert.SerializeObject(this);
        }
    }


    public class PipeResult
    {
        private JToken _content;
        [JsonProperty("content")]
        public JToken Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Assigning null stores an empty-string token instead, so once Content has been
                // set it never reads back as null.
                _content = value ?? "";
            }
        }

        [JsonProperty("error")]
        public RPCResponseError Error { get; set; }

        public PipeResult()
        {
            Error = new RPCResponseError();
        }
    }


    public class RPCResponseError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}

namespace CYVARO.RPA.Plugin.ZExplorer.IPC
{
    public class JSResponse
    {
        public int code { get; set; }
        public object result { get; set; }
    }


    public class JSResponse_CrossDomain
    {
        /// <summary>
        /// The value stays -1 when the incoming JSON has no code field.
        /// </summary>
        public int code { get; set; } = -1;
        public Frame next { get; set; }
    }


    public class Frame
    {
        public string frameIndex { get; set; }

        /// <summary>
        /// The JSON key "params" is a C# keyword, so the property is named param and mapped to that
        /// key here.
        /// </summary>
        [JsonProperty("params")]
        public object param { get; set; }
    }
}
