using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using CYVARO.RPA.Plugin.Excel;
using DevExpress.Spreadsheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.WinAutomation.CommonUtility.Extension
{
    /// <summary>
    /// 单元格值、列号、区域地址、内容文本与路径的转换。
    /// </summary>
    public static class ExcelExtension
    {
        /// <summary>单元格的值：文本、数字（double）、布尔、日期；空单元格为 ""。</summary>
        public static object GetValue(this CellValue value)
        {
            // The flags are tested in this order; a value with none of them set, such as an error,
            // falls through to its text.
            if (value.IsEmpty) return "";
            if (value.IsText) return value.TextValue;
            if (value.IsNumeric) return value.NumericValue;
            if (value.IsBoolean) return value.BooleanValue;
            if (value.IsDateTime) return value.DateTimeValue;
            return value.ToString();
        }

        /// <summary>列字母转列号："A" 为 1，"AB" 为 28。</summary>
        public static int ToNumber(this string column) => column.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

        /// <summary>列号转列字母：1 为 "A"，28 为 "AB"。</summary>
        public static string NumberToColumn(this int number)
        {
            string name = "";
            // Subtracting 1 before each step makes 26 give "Z": for 28, (27 % 26) gives 'B', then
            // 27 / 26 = 1 gives 'A', so the result is "AB".
            for (; number > 0; number = (number - 1) / 26) name = (char)('A' + (number - 1) % 26) + name;
            return name;
        }

        /// <summary>
        /// 区域文本："B2:D5" 或 "B2" 拆为 (0, 起始行, 起始列, 结束行, 结束列, 文本)；其他地址为 (1, 0, null, 0, null, 文本)。
        /// </summary>
        public static Tuple<int, int, string, int, string, string> ParseRange(this string range)
        {
            // Dollar signs are accepted and dropped. Sheet-qualified, whole-row, whole-column and
            // named ranges do not match and get type 1, and a null range is matched as "".
            Match m = Regex.Match(range ?? "", @"^\$?([A-Za-z]+)\$?(\d+)(?::\$?([A-Za-z]+)\$?(\d+))?$");
            if (!m.Success) return Tuple.Create(1, 0, (string)null, 0, (string)null, range);
            // A single cell repeats itself as the end, so "B2" gives (0, 2, "B", 2, "B", "B2");
            // letters keep their case, and the start is not checked against the end.
            bool single = !m.Groups[3].Success;
            return Tuple.Create(0, int.Parse(m.Groups[2].Value), m.Groups[1].Value,
                int.Parse(single ? m.Groups[2].Value : m.Groups[4].Value), single ? m.Groups[1].Value : m.Groups[3].Value, range);
        }

        /// <summary>JSON 数组（可嵌套）展开为一维数组；null 为 ""。</summary>
        public static object[] ToJsonArray(this string contents) => Flatten(JToken.Parse(contents));

        /// <summary>
        /// 内容展开为一维数组：JSON 数组按 JSON 读；其他文本按行、列分隔符（以及换行、制表符）拆开。
        /// </summary>
        public static object[] ToJsonArray(this string contents, string rowSeparator, string columnSeparator)
        {
            try
            {
                // Text that is valid JSON, such as 12 or true, is read as JSON and not split; a
                // JSON object throws InvalidCastException in Flatten.
                return Flatten(JToken.Parse(contents));
            }
            catch (JsonReaderException)
            {
                // Only JsonReaderException falls back to splitting. All four separators split
                // alike, so rows and columns merge, and empty pieces are kept: "a,,b" gives three
                // items.
                return contents.Split(new[] { rowSeparator, columnSeparator, "\n", "\t" }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// Nested arrays are flattened depth-first, so [[1,2],[3]] gives [1,2,3], and JSON null
        /// becomes "".
        /// </summary>
        private static object[] Flatten(JToken token) => token is JArray array ? array.SelectMany(Flatten).ToArray() : new[] { ((JValue)token).Value ?? "" };

        /// <summary>行号的 JSON 数组转为多行地址：[2,4] 为 "2:2,4:4"。</summary>
        public static string FromJsonArray(this string rows) => string.Join(",", rows.ToJsonArray().Select(r => $"{r}:{r}"));

        /// <summary>列字母的 JSON 数组转为多列地址：["A","C"] 为 "A:A,C:C"。</summary>
        public static string ToJsonStringArray(this string columns) => string.Join(",", columns.ToJsonArray().Select(c => $"{c}:{c}"));

        /// <summary>按换行分行、按制表符分列的文本转为二维数组（T 为 object[,]），短行以 "" 补齐。</summary>
        public static T To2DArray<T>(this string contents) => (T)(object)Grid(contents.Replace("\r\n", "\n"), "\n", "\t");

        internal static object[,] Grid(string contents, string rowSeparator, string columnSeparator)
        {
            string[][] rows = contents.Split(new[] { rowSeparator }, StringSplitOptions.None)
                .Select(r => r.Split(new[] { columnSeparator }, StringSplitOptions.None)).ToArray();
            // The column count comes from the longest row; empty text gives one row holding a
            // single "".
            var grid = new object[rows.Length, rows.Max(r => r.Length)];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < grid.GetLength(1); j++)
                    grid[i, j] = j < rows[i].Length ? rows[i][j] : "";
            return grid;
        }

        public static string SerializeObject(this object value) => JsonConvert.SerializeObject(value);

        /// <summary>目录与文件名合成完整路径；目录为空时文件名即路径。</summary>
        public static string CustomMap(this string path, string name) => Path.GetFullPath(string.IsNullOrEmpty(path) ? name : Path.Combine(path, name));

        /// <summary>已存在的文件改名为第一个不存在的 "名称(n).扩展名"。</summary>
        public static string ExistsNameMap(this string file)
        {
            // For a bare file name the directory is "", and Path.Combine then keeps the new name
            // bare.
            string dir = Path.GetDirectoryName(file), name = Path.GetFileNameWithoutExtension(file), ext = Path.GetExtension(file);
            string next = file;
            // Counting starts at 1 and the first free name wins: with a.txt and a(1).txt present,
            // a(2).txt is returned, while a missing file comes back unchanged.
            for (int n = 1; File.Exists(next); n++) next = Path.Combine(dir, $"{name}({n}){ext}");
            return next;
        }

        /// <summary>
        /// 解密设计器传来的密码：十六进制的 DES 密文，密钥与向量取密钥文本 MD5 的前 8 个字符。
        /// </summary>
        public static string Decode(this string text, string key)
        {
            byte[] secret;
            // BitConverter gives uppercase hex, so the 8 ASCII bytes, used as both key and IV,
            // depend on that case as well as on the key text.
            using (var md5 = MD5.Create()) secret = Encoding.ASCII.GetBytes(BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "").Substring(0, 8));
            // Two hex digits make one byte; an odd trailing digit is ignored, and a non-hex pair
            // throws FormatException.
            byte[] input = Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
            using (var des = DES.Create())
            using (var output = new MemoryStream())
            {
                // DES defaults to CBC with PKCS7 padding; disposing the CryptoStream flushes the
                // last block, so output is read only after this using block ends.
                using (var stream = new CryptoStream(output, des.CreateDecryptor(secret, secret), CryptoStreamMode.Write))
                {
                    stream.Write(input, 0, input.Length);
                }
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }

        /// <summary>单元格文本是否符合筛选条件。</summary>
        public static bool Filter(this string value, string condition, List<Criteria> criterias) => ExcelHelper.ConditionJudgment(value, condition, criterias);
    }
}
