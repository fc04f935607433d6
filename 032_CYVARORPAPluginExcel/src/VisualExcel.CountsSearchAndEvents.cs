/*
 * Implements the counting, empty-cell, used-range and search/replace parts of IExcel, plus private
 * helpers. Every public operation first resolves the worksheet through
 * CheckWorksheetMembershipInWorkbook. In "条件区域" mode, the count and empty-cell methods read one
 * row or column through Instance.ReadRow/ReadColumn as a JSON string list and work on list
 * positions; otherwise they use the sheet's UsedRange. Selection capture shares two fields:
 * captureCallback turns a changed selection into a string, and SelectRuleCallback receives that
 * string once before both are cleared.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        /// <summary>
        /// 获取<see cref="IExcel"/>的视觉实现类
        /// </summary>
        public static IExcel Instance => lazy.Value;
        public static VisualExcel Context => lazy.Value;

        #region 当前视觉实现独立API

        /// <summary>
        /// 指定选区规则后的回调函数，需指定选定函数后委托传入
        /// </summary>
        public Action<string> SelectRuleCallback
        {
            // The setter also clears captureCallback on null, so assigning null cancels any
            // pending capture in one step.
            get => selectRuleCallback;
            set
            {
                selectRuleCallback = value;
                if (value == null) captureCallback = null;
            }
        }
        #endregion

        void IExcel.ReadRowCount(out string numRet, string workbook, string sheet,
            string range, string column)
        {
            Worksheet o = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            if (range.Equals("条件区域"))
            {
                Instance.ReadColumn(out var columnName, workbook, sheet, column);
                var columnNameArr = JsonConvert.DeserializeObject<List<string>>(columnName);
                // Counts the span from the first to the last non-empty entry, blanks inside
                // included. For example, ["", "a", "", "b", ""] gives first 1 and last 3, so the
                // count is 3.
                var lastNotNullIndex = columnNameArr.FindLastIndex(s => !string.IsNullOrEmpty(s));
                var firstNotNullIndex = columnNameArr.FindIndex(s => !string.IsNullOrEmpty(s));
                // Both indexes are -1 only when every entry is empty. If one entry is non-empty,
                // both are found, so a sum of -2 means no content.
                if (lastNotNullIndex + firstNotNullIndex == -2)
                {
                    numRet = "0";
                    return;
                }

                var conditionCount = lastNotNullIndex - firstNotNullIndex + 1;
                numRet = conditionCount.ToString();
                return;
            }

            var Rowcount = o.UsedRange.Rows.Count;
            numRet = Rowcount.ToString();
            // An empty sheet still reports a one-row used range. A null Value marks it as blank,
            // so "0" is returned instead of "1".
            if (Rowcount == 1 && o.UsedRange.Value == null)
            {
                numRet = "0";
            }

        }

        void IExcel.ReadColumnCount(out string numRet, string workbook, string sheet,
            string range, int row)
        {
            Worksheet o = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            if (range.Equals("条件区域"))
            {
                Instance.ReadRow(out var rowName, workbook, sheet, row);
                var rowNameArr = JsonConvert.DeserializeObject<List<string>>(rowName);
                // Same first-to-last non-empty span as ReadRowCount, taken along the given row
                // instead of a column.
                var lastNotNullIndex = rowNameArr.FindLastIndex(s => !string.IsNullOrEmpty(s));
                var firstNotNullIndex = rowNameArr.FindIndex(s => !string.IsNullOrEmpty(s));
                if (lastNotNullIndex + firstNotNullIndex == -2)
                {
                    numRet = "0";
                    return;
                }
                var conditionCount = lastNotNullIndex - firstNotNullIndex + 1;
                numRet = conditionCount.ToString();
                return;
            }

            var columnCount = o.UsedRange.Columns.Count;
            numRet = columnCount.ToString();
            // A blank sheet reports one used column with a null Value, which is reported as "0".
            if (columnCount == 1 && o.UsedRange.Value == null)
            {
                numRet = "0";
            }

        }

        void IExcel.GetEmptyCell(out string firstCell, string workbook, string sheet, 
            string range, string column, int row)
        {
            CheckWorksheetMembershipInWorkbook(workbook, sheet);
            if (range.Equals("条件区域"))
            {
                Instance.ReadRow(out var rowName, workbook, sheet, row);
                var rowNameArr = JsonConvert.DeserializeObject<List<string>>(rowName);
                // The 0-based list index plus 1 gives a 1-based column, so -1 (no empty entry)
                // becomes 0. For example, ["a","","c"] gives 1, then 2, which is "B". With no gap,
                // Count+1 names the column just past the values read, and only the column letters
                // are returned.
                var firstEmptyColumnIndex = rowNameArr.FindIndex(s => string.IsNullOrEmpty(s)) + 1;
                firstCell = (firstEmptyColumnIndex == 0 ? rowNameArr.Count + 1 : firstEmptyColumnIndex)
                    .ToNumberLetter();

                return;
            }
            Instance.ReadColumn(out var columnName, workbook, sheet, column);
            var columnNameArr = JsonConvert.DeserializeObject<List<string>>(columnName);
            // List position 0 is treated as row 1. With column "C" and values ["x","y"], there is
            // no empty entry, so the result is "C3".
            var firstEmptyRowIndex = columnNameArr.FindIndex(s => string.IsNullOrEmpty(s)) + 1;
            firstCell = column + (firstEmptyRowIndex == 0 ? columnNameArr.Count + 1 : firstEmptyRowIndex);
        }

        void IExcel.GetLastEmptyCell(out string lastCell, string workbook, string sheet, 
            string range, string column, int row)
        {
            CheckWorksheetMembershipInWorkbook(workbook, sheet);
            if (range.Equals("条件区域"))
            {
                Instance.ReadRow(out var rowName, workbook, sheet, row);
                var rowNameArr = JsonConvert.DeserializeObject<List<string>>(rowName);
                // The result is one position after the last empty entry. ["a","","c"] gives
                // FindLastIndex 1, then 2, and the output is 3, which is "C". With no empty entry
                // the result falls back to column 1.
                var lastEmptyColumnIndex = rowNameArr.FindLastIndex(s => string.IsNullOrEmpty(s)) + 1;
                lastCell = (lastEmptyColumnIndex == 0 ? 1 : lastEmptyColumnIndex + 1)
                    .ToNumberLetter();

                return;
            }
            Instance.ReadColumn(out var columnName, workbook, sheet, column);
            var columnNameArr = JsonConvert.DeserializeObject<List<string>>(columnName);
            // Same rule along a column. With "C" and ["a","","c"], the result is "C3"; with no
            // empty entry it is "C1".
            var lastEmptyRowIndex = columnNameArr.FindLastIndex(s => string.IsNullOrEmpty(s)) + 1;
            lastCell = column + (lastEmptyRowIndex == 0 ? 1 : lastEmptyRowIndex + 1);
        }

        void IExcel.GetEditRange(string workbook, string sheet, 
            out int startRowNum, out string startColumn, out int endRowNum, out string endColumn)
        {
            // UsedRange need not start at A1, so its start row and column are added to the counts.
            // For B3:D10, Row is 3 and Rows.Count is 8, giving end row 3+8-1=10. Column is 2 and
            // Columns.Count is 3, giving 2+3-1=4, which is "D".
            var All = CheckWorksheetMembershipInWorkbook(workbook, sheet).UsedRange;
            startRowNum = All.Row;
            startColumn = All.Column.ToNumberLetter();
            endRowNum = All.Rows.Count + startRowNum - 1;
            endColumn = (All.Columns.Count + All.Column - 1).ToNumberLetter();
        }

        void IExcel.Search(string workbook, string sheet, string mode, string option,
            string range, string input, string replace, bool wholeWord, string matchRange,
            int outType, out string output)
        {
            Worksheet o = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            StringBuilder outputStr = new StringBuilder();
            Range cells;
            var usedCells = o.UsedRange;
            // The option picks the cells to scan. Any unlisted option scans the whole used range.
            switch (option)
            {
                case "指定区域":
                    // The address string is split into a tuple whose parts are handed to
                    // SelectVisualRange.
                    var refer = range.SplitCellIndex();
                    cells = SelectVisualRange(workbook, sheet, refer.Item2, refer.Item3,
                        refer.Item4, refer.Item5, refer.Item1, refer.Item6);
                    break;
                case "所有列":
                    // range is a row number: that row from column A to the last used column.
                    cells = o.Range[$"A{range}:{(usedCells.Columns.Count + usedCells.Column - 1).ToNumberLetter()}{range}"];
                    break;
                case "所有行":
                    // range is a column letter: that column from row 1 down.
                    cells = o.Range[$"{range}1:{range}{usedCells.Rows.Count}"];
                    break;
                default:
                    cells = usedCells;
                    break;
            }
            outputStr.Append("[");
            List<string> result = new List<string>();
            // Cells are visited in the range's own enumeration order, so "第一个" returns the first
            // match in that order.
            foreach (Range cell in cells)
            {
                string cellValue = cell.Value?.ToString();
                // Blank cells are skipped, so an empty input string never matches them.
                if(cellValue is null) { continue; }
                // wholeWord demands an exact, case-sensitive equality. Otherwise any
                // case-sensitive substring match counts.
                if((wholeWord && cellValue.Equals(input)) || (!wholeWord && cellValue.Contains(input)))
                {
                    // outType 0 yields an address such as "B3". Any other value yields ["B",3]. The
                    // matches form a JSON array.
                    result.Add(outType == 0 ? $"\"{cell.Column.ToNumberLetter()}{cell.Row}\"" : $"[\"{cell.Column.ToNumberLetter()}\",{cell.Row}]");
                    if(mode == "替换")
                    {
                        // Replace mode rewrites every occurrence of input inside the matched cell
                        // and stores the result back as a string.
                        cell.Value = cellValue.Replace(input, replace);
                    }
                    if (matchRange.Equals("第一个")) break;
                }
            }

            // With no matches the output is "[]".
            outputStr.Append(string.Join(",", result) + "]");

            output = outputStr.ToString();
        }

        #region 私有方法池子

        /// <summary>
        /// Any exception from resolving the address is swallowed. The caller gets false and a null
        /// range.
        /// </summary>
        bool TryGetRange(Worksheet o, string address, out Range Out)
        {
            try
            {
                Out = o.Range[address];
                return true;
            }
            catch (Exception)
            {
                Out = null;
                return false;
            }
        }

        /// <summary>
        /// excel定位
        /// </summary>
        /// <returns></returns>
        private Application GetApp_COM()
        {
            // The ProgID lookup returns null when no COM class is registered under that name,
            // which is reported as an exception.
            var type = Type.GetTypeFromProgID("Excel.Application");
            if (type == null) { throw new Exception("Excel未安装"); }
            //直接初始化
            var excelApp = (Application)Activator.CreateInstance(type);//先初始化已获得excel服务

            return excelApp;
        }

        /// <summary>
        /// wps定位
        /// </summary>
        /// <returns></returns>
        private Application GetApp_WPS()
        {
            // Same creation path as GetApp_COM, but under the "Ket.Application" ProgID. It throws
            // the same message when that ProgID is not registered.
            var type = Type.GetTypeFromProgID("Ket.Application");
            if (type == null) { throw new Exception("Excel未安装"); }
            //直接初始化
            var excelApp = (Application)Activator.CreateInstance(type);//先初始化已获得excel服务

            return excelApp;
        }

        /// <summary>
        /// Matches the workbook before-close event signature. It routes the closing workbook's full
        /// path to Instance.Close with the "缓存工作簿" flag and leaves cancel untouched, so the close
        /// proceeds.
        /// </summary>
        private void CloseWorkbookHandler(Workbook o, ref bool cancel) 
            => Instance.Close(o.FullName, "缓存工作簿", "");

        // 输入<指定起始单元格>在指定选区后执行<指定区域还是指定当前区域 eg:当前区域>
        private void SelectionChangeHandler(object o, Range target)
        {
            // A capture runs only once per arming. Setting SelectRuleCallback to null also clears
            // captureCallback through its setter, so later selection changes do nothing until both
            // are set again.
            if (this.captureCallback != null)
            {
                var output = this.captureCallback(o as Worksheet, target);
                this.SelectRuleCallback?.Invoke(output);
                this.SelectRuleCallback = null;
                this.captureCallback = null;
            }
        }
        private T GetPivotFieldValue<T>(PivotField o, string s)
        {
            try
            {
                // Reads the named property by reflection and converts it to T. For an unknown
                // name, the null-conditional yields null, which ChangeType rejects for value
                // types. That failure, like any other, returns default(T).
                return (T)Convert.ChangeType(typeof(PivotField).GetProperty(s)?.GetValue(o), typeof(T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        #endregion
    }
}
