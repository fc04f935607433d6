using System;
using System.Collections.Generic;
using System.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility.Extension;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 列名换算、筛选条件判断与宏参数。
    /// </summary>
    internal static class ExcelHelper
    {
        internal static string GetColumnName(int number) => number.NumberToColumn();

        internal static int GetExcelColumnNumber(string column) => column.ToNumber();

        /// <summary>
        /// 条件为 "或" 时符合任一项即可，否则须符合每一项。比较方式：等于、不等于、大于、大于或等于、
        /// 小于、小于或等于（两边都是数字时按数字比较）、包含、不包含、开头是、结尾是。
        /// </summary>
        internal static bool ConditionJudgment(string value, string condition, List<Criteria> criterias)
        {
            Func<Criteria, bool> test = criteria =>
            {
                string other = criteria.Value ?? "";
                // Numeric only when both sides parse under the current culture, otherwise ordinal
                // text: "10" against "9" is greater as numbers but less as text.
                int cmp = double.TryParse(value, out double a) && double.TryParse(other, out double b) ? a.CompareTo(b) : string.CompareOrdinal(value, other);
                switch (criteria.Operator)
                {
                    case "等于": return cmp == 0;
                    case "不等于": return cmp != 0;
                    case "大于": return cmp > 0;
                    case "大于或等于": return cmp >= 0;
                    case "小于": return cmp < 0;
                    case "小于或等于": return cmp <= 0;
                    // The text tests skip the numeric parse; an empty or null Value is contained
                    // in, starts and ends every string.
                    case "包含": return value.Contains(other);
                    case "不包含": return !value.Contains(other);
                    case "开头是": return value.StartsWith(other);
                    case "结尾是": return value.EndsWith(other);
                    default: return false;
                }
            };
            // With no criteria, "或" gives false and any other condition gives true.
            return condition == "或" ? criterias.Any(test) : criterias.All(test);
        }

        /// <summary>宏的参数：JSON 数组的各项；没有参数时为空数组。</summary>
        internal static object[] GetParObject(string args) =>
            string.IsNullOrWhiteSpace(args) ? new object[0] : JArray.Parse(args).Select(t => ((JValue)t).Value).ToArray();
    }
}
