/*
 * Reads cell values from one sheet of an open workbook through Excel interop and returns them as
 * text. ReadCell returns a single cell's value as plain text. ReadRange, ReadRow and ReadColumn
 * return JSON-like text, or the literal "null" when Excel gives back no value. ReadRangeV2 parses
 * a range string and hands its parts to ReadRange through Instance. Every read first resolves the
 * worksheet from the workbook and sheet names.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        #region ReadCell
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.ReadCell(out string strCell, string workbook, string sheet, string column, string row)
        {
            // The column letters and row text are joined into an A1 address, so "B" and "3" read
            // cell B3.
            object returnData = CheckWorksheetMembershipInWorkbook(workbook, sheet).Range[column + row].Value;
            if (returnData == null)
            {
                // An empty cell gives an empty string here, unlike the other reads, which return
                // "null".
                strCell = string.Empty;
                return;
            }

            strCell = returnData.ToString();
        }
        #endregion ReadCell

        #region ReadRange
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.ReadRange(out string arrayRet, string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range)
        {
            // Value is null, a scalar or an array, depending on the range Excel selects, so all
            // three cases are handled below.
            object returnValue = SelectVisualRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range).Value;

            if (returnValue == null)
            {
                arrayRet = "null";
            }
            else if (!(returnValue is Array))
            {
                if (returnValue is string)
                {
                    // A single string value is written as a JSON string, its quotes and
                    // backslashes escaped.
                    arrayRet = JsonHelper.SerializeObject(returnValue);
                }
                else
                {
                    // Numbers, booleans and dates are formatted with the current culture, so 3.5
                    // may come out as "3,5" on some systems.
                    arrayRet = string.Format("{0}", returnValue);
                }
            }
            else
            {
                arrayRet = JsonHelper.SerializeObject(returnValue);
            }

            // Strips the quotes around serialized object text (a value that starts with { and ends
            // with }); the quotes inside it stay escaped. This runs on every branch, including the
            // single string.
            arrayRet = arrayRet.Replace("\"{", "{");
            arrayRet = arrayRet.Replace("}\"", "}");


        }
        #endregion ReadRange

        #region ReadRangeV2
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.ReadRangeV2(out string arrayRet, string workbook, string sheet, string range)
        {
            var rangeInfo = range.getRangeExcel();
            // The tuple is mapped by position: Item1 becomes the type argument and Item6 the range
            // text, so the tuple order differs from ReadRange's parameter order.
            Instance.ReadRange(out arrayRet, workbook, sheet, rangeInfo.Item2, rangeInfo.Item3, rangeInfo.Item4, rangeInfo.Item5, rangeInfo.Item1, rangeInfo.Item6);
        }
        #endregion ReadRangeV2

        #region ReadRow
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.ReadRow(out string arrayRet, string workbook, string sheet, int rowIndex)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            Range _range = worksheet.UsedRange;
            // The row always starts at column A, even when the used range starts further right, so
            // leading blank cells are included. If the used range starts at column 3 and has 4
            // columns, the last column is 3 + 4 - 1 = 6, which is F.
            object returnValue = worksheet.Range[worksheet.Cells[rowIndex, "A"], worksheet.Cells[rowIndex, _range.Column + _range.Columns.Count - 1]].Value;
            if (returnValue == null)
            {
                arrayRet = "null";
            }
            else if (!(returnValue is Array))
            {
                // A single value is wrapped in a one-element array, so callers always receive a
                // list.
                arrayRet = JsonHelper.SerializeObject((new object[] { returnValue }));
            }
            else
            {
                // The one-row or one-column block is written as a flat list, as NonVisualExcel
                // does, so the counting and empty-cell commands can read it back.
                arrayRet = JsonHelper.SerializeObject(((Array)returnValue).Cast<object>());
                // Unquotes nested array text; the escapes in cell values stay.
                arrayRet = arrayRet.Replace("\"[", "[");
                arrayRet = arrayRet.Replace("]\"", "]");
            }

            // The same object-text unquoting as in ReadRange is applied to every branch.
            arrayRet = arrayRet.Replace("\"{", "{");
            arrayRet = arrayRet.Replace("}\"", "}");


        }
        #endregion ReadRow

        #region ReadColumn
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.ReadColumn(out string arrayRet, string workbook, string sheet, string columnName)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            Range _range = worksheet.UsedRange;
            // The column runs from row 1 to the last used row. A used range that starts at row 2
            // with 5 rows ends at 2 + 5 - 1 = 6.
            object returnValue = worksheet.Range[worksheet.Cells[1, columnName], worksheet.Cells[_range.Row + _range.Rows.Count - 1, columnName]].Value;
            if (returnValue == null)
            {
                arrayRet = "null";
            }
            else if (!(returnValue is Array))
            {
                arrayRet = JsonHelper.SerializeObject((new object[] { returnValue }));
            }
            else
            {
                arrayRet = JsonHelper.SerializeObject(((Array)returnValue).Cast<object>());
                arrayRet = arrayRet.Replace("\"[", "[");
                arrayRet = arrayRet.Replace("]\"", "]");
            }

            arrayRet = arrayRet.Replace("\"{", "{");
            arrayRet = arrayRet.Replace("}\"", "}");

        }
        #endregion ReadColumn
    }
}
