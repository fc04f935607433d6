/*
 * Copies, pastes and formats Excel worksheet ranges through COM interop, as part of a class that
 * implements IExcel explicitly. Every method first resolves the worksheet with
 * CheckWorksheetMembershipInWorkbook. CopyRange and PastRange share the selectionRange field:
 * CopyRange stores the range it copied, and PastRange throws unless a copy was made first.
 * DeleteDuplicates reports how many rows the used range lost, and the remaining methods set column
 * width, row height, cell fill colour and font colour.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.CompilerServices;
using Utils = CYVARO.RPA.Plugin.Excel.Utilities;
using Newtonsoft.Json;
using DevExpress.XtraPrinting;
using Excel = Microsoft.Office.Interop.Excel;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        /// <summary>
        /// Copies the range.
        /// </summary>
        /// <param name="workbook">The workbook.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <param name="startRow">The start row.</param>
        /// <param name="lastRow">The last row.</param>
        /// <param name="startColumn">The start column.</param>
        /// <param name="lastColumn">The last column.</param>
        /// <param name="startColumn2">The start column2.</param>
        /// <param name="startRow2">The start row2.</param>
        /// <param name="lastColumn2">The last column2.</param>
        /// <param name="lastRow2">The last row2.</param>
        /// <param name="arrayRet">The array ret.</param>
        /// <exception cref="PluginException">Unknown range selection option selected</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.CopyRange(string workbook, string sheet, string mode, string column, int row, int startRow, int lastRow, string startColumn, string lastColumn, string startColumn2, int startRow2, string lastColumn2, int lastRow2, out string arrayRet)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);

            // UsedRange need not start at A1, so its last column is Column + Columns.Count - 1;
            // for a used range C2:E10 that is 3 + 3 - 1 = 5, column E.
            Range sheetDimension = worksheet.UsedRange;

            Range range = null;
            switch (mode)
            {
                case "Manual":
                    range = worksheet.get_Range($"{column}{row}");
                    break;
                case "Line":
                    // "Line" spans whole rows startRow..lastRow, from column A to the last used
                    // column.
                    range = worksheet.get_Range(worksheet.Cells[startRow, "A"], worksheet.Cells[lastRow, sheetDimension.Column + sheetDimension.Columns.Count - 1]);
                    break;
                case "Column":
                    // "Column" spans columns startColumn..lastColumn, from row 1 to the last used
                    // row, for example 2 + 9 - 1 = 10 for C2:E10.
                    range = worksheet.get_Range(worksheet.Cells[1, startColumn], worksheet.Cells[sheetDimension.Row + sheetDimension.Rows.Count - 1, lastColumn]);
                    break;
                case "RowColumn":
                    range = worksheet.get_Range(worksheet.Cells[startRow2, startColumn2], worksheet.Cells[lastRow2, lastColumn2]);
                    break;
                case "WholeSheet":
                    range = sheetDimension;
                    break;
                default:
                    throw new PluginException("Unknown range selection option selected");
            }

            // Range.Copy with no destination puts the range on the clipboard.
            range?.Copy(Type.Missing);
            // Remembered so a later PastRange call can copy this same range to a new place.
            selectionRange = range;

            // get_Value returns null for an empty single cell, an array for a multi-cell range,
            // and a plain value for a single filled cell; the three branches handle these cases.
            if (range.get_Value(Type.Missing) == null)
            {
                arrayRet = "";
            }
            else if (range.get_Value(Type.Missing) is Array)
            {
                arrayRet = Utils.SerializeObject(range.get_Value(Type.Missing));
            }
            else
            {
                // A single value is wrapped in a one-element array, so it is serialized in the
                // same array form as a multi-cell range.
                object[] nullArray = { range?.get_Value(Type.Missing) };

                arrayRet = Utils.SerializeObject(nullArray);
            }
            
            // Both replacements run in order on the serialized text, the empty-string case
            // included.
            arrayRet = Utils.ReplaceSpecialCharacters(arrayRet, "\\/", "@/");
            arrayRet = Utils.ReplaceSpecialCharacters(arrayRet, "$.", "$\\.");
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.PastRange(string workbook, string sheet, string column, string row)
        {
            // The destination is one cell address built by joining the strings, e.g. "B" + "5"
            // gives "B5". The worksheet lookup runs before the null check, so a bad workbook or
            // sheet fails first.
            Range range = CheckWorksheetMembershipInWorkbook(workbook, sheet).get_Range(column + row);

            if (selectionRange == null)
            {
                throw new PluginException("Not range has been copied ");
            }

            // Range.Copy with a destination writes to that cell directly, without the clipboard.
            selectionRange.Copy(range);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.DeleteDuplicates(string workbook, string sheet, string columns, string header, out string numRet)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);

            // The row count is taken before removal so the difference can be reported afterwards.
            int rowColum = worksheet.UsedRange.Rows.Count;

            // A header value equal to "No header" passes xlNo, so row 1 is compared as data; any
            // other value passes xlYes and row 1 is kept as the header.
            if (header.Equals("No header"))
            {
                worksheet.UsedRange.RemoveDuplicates(Utils.ReadColumns(columns), XlYesNoGuess.xlNo);
            }
            else
            {
                worksheet.UsedRange.RemoveDuplicates(Utils.ReadColumns(columns), XlYesNoGuess.xlYes);
            }
            
            int rowColum2 = worksheet.UsedRange.Rows.Count;

           
            // Example: 20 used rows before and 17 after returns "3".
            numRet = string.Format("{0}", rowColum - rowColum2); 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.SetWidth(string workbook, string sheet, string columns, float width)
        {
            // Empty or whitespace input, or any text containing "null", applies the width to every
            // column of the sheet; otherwise Utils.ConvertToArray turns the text into the range
            // address.
            if (string.IsNullOrWhiteSpace(columns) || columns.Contains("null"))
            {
                CheckWorksheetMembershipInWorkbook(workbook, sheet).Columns.ColumnWidth = width;
            }
            else
            {
                CheckWorksheetMembershipInWorkbook(workbook, sheet).get_Range(Utils.ConvertToArray(columns), Type.Missing).ColumnWidth = width;
                
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.SetHeight(string workbook, string sheet, string rows, float height)
        {
            // Same rule as SetWidth, with Utils.ConvertRowsToArray building the row address.
            if (string.IsNullOrWhiteSpace(rows) || rows.Contains("null"))
            {
                CheckWorksheetMembershipInWorkbook(workbook, sheet).Rows.RowHeight = height;
            }
            else
            {
                CheckWorksheetMembershipInWorkbook(workbook, sheet).get_Range(Utils.ConvertRowsToArray(rows), Type.Missing).RowHeight = height;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.SetCellBackground(string workbook, string sheet, string column, int row, string color)
        {
            Range range = CheckWorksheetMembershipInWorkbook(workbook, sheet).get_Range($"{column}{row}");
            // Interior.Color sets the cell fill, using the value Utils.GetColor derives from the
            // colour string.
            range.Interior.Color = Utils.GetColor(color);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.SetCellFont(string workbook, string sheet, string column, int row, string color)
        {
            Range range = CheckWorksheetMembershipInWorkbook(workbook, sheet).get_Range($"{column}{row}");
            // Same colour conversion as SetCellBackground, applied to the text colour instead of
            // the fill.
            range.Font.Color = Utils.GetColor(color);
        }

    }
}
