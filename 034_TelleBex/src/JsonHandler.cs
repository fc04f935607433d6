using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace TelleBex
{
    /// <summary>
    /// Fills a caller-supplied dictionary with values read from a JSON object, key by key.
    /// </summary>
    public class JsonHandler
    {
        /// <summary>
        /// 处理Json数据
        /// </summary>
        /// <param name="CKeyValuePairs"></param>
        /// <returns></returns>
        public bool HandleJson(Dictionary<string, object> CKeyValuePairs, string strJson)
        {
            bool bRt;
            try
            {
                // Text that is not a JSON object, or a null string, throws here. An empty string
                // gives null, which then throws at the first lookup. With an empty dictionary
                // nothing is looked up and the method returns true.
                JObject strJo = JsonConvert.DeserializeObject<JObject>(strJson);
                for (int I = 0; I < CKeyValuePairs.Count; ++I)
                {
                    // Keys are read from a fresh list snapshot each pass, so the values written
                    // below do not disturb the loop.
                    string strKey = CKeyValuePairs.ToList()[I].Key;
                    bRt = strJo.ContainsKey(strKey);
                    if (bRt)
                    {
                        string strRt = strJo[$"{strKey}"].ToString();

                        // Stores the JToken itself, not a converted value, so callers must
                        // convert. Key matching is case-sensitive.
                        CKeyValuePairs[$"{strKey}"] = strJo[$"{strKey}"];
                        
                    }
                    else
                    {
                        // Stops at the first missing key; keys checked earlier keep their new
                        // values.
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // Every failure, bad JSON included, surfaces as a plain Exception prefixed
                // "Invalid Param:".
                throw new System.Exception($"Invalid Param:{ex.Message }");
            }
        }
    }
}
