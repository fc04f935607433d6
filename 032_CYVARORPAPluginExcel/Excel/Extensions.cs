/*
 * Helpers the visual Excel side calls for splitting text into arrays, pulling text between
 * markers, converting between column letters and numbers, parsing range addresses, turning color
 * text into an Excel color value and hashing passwords. Most methods only forward to a shared
 * helper, and several are aliases of the same helper, so changing that helper changes every alias.
 * No state is shared.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CYVARO.RPA.WinAutomation.CommonUtility.Extension;
using WinRPA;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 界面操作（VisualExcel）用到的文本、列号与区域换算；同一换算在无界面一侧的名称见各方法。
    /// </summary>
    internal static class Extensions
    {
        /// <summary>逗号分隔的文本拆为数组。</summary>
        internal static object[] SplitWithStr(this string text) => text.Split(',');

        /// <summary>按 "\r\n" 分行、按逗号分列的文本转为二维数组（T 为 object[,]）。</summary>
        internal static T ToArray<T>(this string text) => (T)(object)ExcelExtension.Grid(text, "\r\n", ",");

        /// <summary>取出每对起止标记之间的文本。</summary>
        internal static string[] JsonConvertToArray(this string text, string start, string end) =>
            Regex.Matches(text, Regex.Escape(start) + "(.*?)" + Regex.Escape(end), RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Boxes each string so the result fits where an object array is expected.
        /// </summary>
        internal static object[] ToObjectArray(this string[] items) => items.Cast<object>().ToArray();

        /// <summary>
        /// This and ColumnConvertToInt both call ToNumber, so they give the same number for the
        /// same letters.
        /// </summary>
        internal static int GetColIndex(this string column) => column.ToNumber();

        internal static int ColumnConvertToInt(this string column) => column.ToNumber();

        internal static string ToNumberLetter(this int number) => number.NumberToColumn();

        internal static string XlColumnIndexToName(this int number) => number.NumberToColumn();

        /// <summary>
        /// All three range methods return ParseRange's tuple unchanged; Search reads Item1 to Item6
        /// from SplitCellIndex's result.
        /// </summary>
        internal static Tuple<int, int, string, int, string, string> GetRangeValue(this string range) => range.ParseRange();

        internal static Tuple<int, int, string, int, string, string> getRangeExcel(this string range) => range.ParseRange();

        internal static Tuple<int, int, string, int, string, string> SplitCellIndex(this string range) => range.ParseRange();

        /// <summary>
        /// Accepts whatever ColorTranslator.FromHtml accepts, since ColorMap converts the text
        /// first.
        /// </summary>
        internal static int GetRgbColor(this string color) => ColorMap.ToOle(color);

        internal static string ToColumnsAddress(this string columns) => columns.ToJsonStringArray();

        internal static string ConvertRangeString(this string rows) => rows.FromJsonArray();

        /// <summary>打开密码的写法与加密（Encrypt）设置的相同，所以加密过的工作簿能再打开。</summary>
        internal static string EncodePasswd(this string password) => StringUtil.MD5(password, "HASH_SALT_PLACEHOLDER");

        internal static string GetAbsolutePath(string basePath, string path) => basePath.CustomMap(path);
    }
}
