/*
 * Holds one SAP selector item: the name and value from the base class plus a pattern string and an
 * accuracy flag, written to JSON as "pattern" and "accurate". The constructor presets Pattern from
 * a message-catalog entry and sets Accurate to true. Convert2Props copies all four values into a
 * Core.Commons.Props object.
 */
using Newtonsoft.Json;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.Plugin.GUI.Commons;

namespace CYVARO.RPA.Plugin.SAP
{
    public class SapSelectorItemProperty : SelectorItemProperty
    {
        public SapSelectorItemProperty(string name, object value) : base(name, value)
        {
            this.Pattern = wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(2572);
            this.Accurate = true;
        }

        // Public attributes
        [JsonProperty("pattern")] public string Pattern { get; set; }
        /// <summary>
        /// The flag goes through BoolConverter when read or written as JSON, not through the
        /// serializer's default boolean handling.
        /// </summary>
        [JsonProperty("accurate")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Accurate { get; set; }

        // Public methods
        public Core.Commons.Props Convert2Props()
        {
            // Props holds the flag as a string: catalog entry 988 when Accurate is true and 974
            // when it is false. Name, Pattern and Value are assigned unchanged.
            Core.Commons.Props selectorItemProps = new Core.Commons.Props
            {
                Accurate = Accurate ? wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(988) : wQQNukFM9K5YXjRvSaB.MessageCatalog.O7OFVAraEW(974),
                 Name = Name,
                 Pattern = Pattern,
                 Value = Value
            };
 
            return selectorItemProps;
        }
    }
}
