using Newtonsoft.Json;
using System;

namespace CYVARO.RPA.Plugin.GUI.Commons
{
    /// <summary>
    /// The "accurate" flag of the selector properties (CV, Windows, SAP): written as true/false,
    /// read from a JSON bool or from its text ("true"/"false", as Props keeps it).
    /// </summary>
    public class BoolConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Boolean)
                return (bool)reader.Value;
            return string.Equals(Convert.ToString(reader.Value), "true", StringComparison.OrdinalIgnoreCase);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((bool)value);
        }
    }
}
