/*
 * Plain data shapes for parameter JSON read and written with Newtonsoft.Json: InputModel describes
 * one configurable field, OutputModel a name and value pair, and emInputType lists field kinds
 * whose text names match the ones the type property takes.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace RobotLiteControls
{
    /// <summary>
    /// Every property carries JsonRequired, so deserializing an object in which any of them is
    /// missing or null throws; number and value are plain strings too.
    /// </summary>
    public class InputModel
    {
        //name属性
        [JsonRequiredAttribute]
        public string name { get; set; }
        //label属性
        [JsonRequiredAttribute]
        public string label { get; set; }
        //类型属性
        /// <summary>
        /// 输入标签 input,radio,checkbox,comboBox
        /// </summary>
        [JsonRequiredAttribute]
        public string type { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        [JsonRequiredAttribute]
        public string value { get; set; }

        /// <summary>
        /// 标签配置后序号
        /// </summary>
        [JsonRequiredAttribute]
        public string number { get; set; }
    }

    public class OutputModel
    {
        //name属性
        [JsonRequiredAttribute]
        public string name { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        [JsonRequiredAttribute]
        public string value { get; set; }
    }

    public enum emInputType
    {
        [EnumMember(Value = "input")]
        input = 0,

        [EnumMember(Value = "radio")]
        radio = 1,

        [EnumMember(Value = "checkbox")]
        checkbox = 2,

        [EnumMember(Value = "comboBox")]
        comboBox = 3
    }

   

}
