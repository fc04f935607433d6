using System.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility.Extension;
using Newtonsoft.Json;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 界面操作用到的序列化、列与行列表换算和颜色。
    /// </summary>
    internal static class Utilities
    {
        internal static string SerializeObject(object value) => JsonConvert.SerializeObject(value);

        internal static string ReplaceSpecialCharacters(string text, string oldValue, string newValue) => text.Replace(oldValue, newValue);

        /// <summary>列的 JSON 数组（列字母或列号）转为列号数组，供 RemoveDuplicates 使用。</summary>
        internal static object ReadColumns(string columns) =>
            columns.ToJsonArray().Select(c => int.TryParse(c.ToString(), out int n) ? n : c.ToString().ToNumber()).ToArray();

        /// <summary>列字母的 JSON 数组转为多列地址。</summary>
        internal static string ConvertToArray(string columns) => columns.ToJsonStringArray();

        /// <summary>行号的 JSON 数组转为多行地址。</summary>
        internal static string ConvertRowsToArray(string rows) => rows.FromJsonArray();

        internal static int GetColor(string color) => ColorMap.ToOle(color);
    }
}
