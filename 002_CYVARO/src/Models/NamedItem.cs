/*
 * Holds one name, mapped to the JSON field "name".
 */
using Newtonsoft.Json;

namespace Models
{
    class NamedItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
