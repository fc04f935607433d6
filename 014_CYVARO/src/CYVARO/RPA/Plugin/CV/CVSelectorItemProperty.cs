/*
 * Extends the selector property with a match pattern and an accuracy flag, both serialized to
 * JSON. It can convert itself into a Props object, which carries the accuracy flag as text.
 */
using CYVARO.RPA.Plugin.GUI.Commons;
using Newtonsoft.Json;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.Core.Commons;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.CV
{
    /// <summary>
    /// 属性对象
    /// </summary>
    public class CVSelectorItemProperty : SelectorItemProperty
    {
        /// <summary>
        /// 属性对象 构造函数
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="value">属性值</param>
        public CVSelectorItemProperty(string name, object value) : base(name, value)
        {
            // New properties default to a "Contains" match that is not accurate; callers change
            // Pattern and Accurate afterwards if they need something else.
            this.Pattern = "Contains";
            this.Accurate = false;
        }

        /// <summary>
        /// 精确性匹配
        /// </summary>
        [JsonConverter(typeof(BoolConverter))]
        [JsonProperty("accurate")]
        public bool Accurate
        {
            get;
            set;
        }

        /// <summary>
        /// 匹配条件
        /// </summary>
        [JsonProperty("pattern")]
        public string Pattern
        {
            get;
            set;
        }

        /// <summary>
        /// 将属性对象转换为统一的属性对象
        /// </summary>
        /// <returns></returns>
        public Props Convert2Props()
        {
            // Props takes Accurate as the string "true" or "false", so the bool is mapped here;
            // Name and Value come from the base class.
            return new Props()
            {
                Accurate = this.Accurate ? "true" : "false",
                Name = this.Name,
                Pattern = this.Pattern,
                Value = this.Value,
            };
        }
    }
}
