/*
 * Reads and writes Excel worksheets through Office interop. The AutoFilter rules of a sheet, or
 * the settings and fields of the PivotTable under a range, are serialized to JSON strings. Cells,
 * rows and columns are written, and rows deleted, on a sheet that
 * CheckWorksheetMembershipInWorkbook resolves from a workbook name and a sheet name. The row and
 * column writers parse a tagged content string into an object array and assign it to a range sized
 * to match the item count.
 */
namespace CYVARO.RPA.Plugin.Excel
{
    using Microsoft.Office.Interop.Excel;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;

    /// <summary>
    /// Excel 應用程式操作功能
    /// </summary>
    public partial class VisualExcel : IExcel
    {
        /// <summary>
        /// Lazy builds the single VisualExcel only when Value is first read, and by default does so
        /// thread-safely.
        /// </summary>
        private static readonly Lazy<VisualExcel> lazy = new Lazy<VisualExcel>(() => new VisualExcel());
        private Dictionary<string, Microsoft.Office.Interop.Excel.Workbook> wbDic;
        private Dictionary<string, string> workbookNameDic;
        private Action<string> selectRuleCallback;
        private Range selectionRange;

        /// <summary>
        /// Imports the COM Running Object Table lookup from ole32; a nonzero return value is a
        /// failing HRESULT.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        /// <summary>
        /// Its signature matches GetAutoFilterInfo and GetPivotTableInfo, so either method can be
        /// assigned to it.
        /// </summary>
        private Func<Microsoft.Office.Interop.Excel.Worksheet, Range, string> captureCallback;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetAutoFilterInfo(Microsoft.Office.Interop.Excel.Worksheet o, Range s)
        {
            // A sheet without an AutoFilter gives null here, so both null and an empty Filters
            // collection return the literal "[]".
            var filters = o?.AutoFilter?.Filters;
            if (filters == null || filters.Count == 0) return "[]";
            var list = new List<FilterRule>();
            foreach (Filter filter in filters)
            {
                // Operator is stored as its integer enum value so the JSON holds a number; the
                // criteria are copied as the objects Excel returns.
                var rule = new FilterRule
                {
                    Criteria1 = filter.Criteria1,
                    Criteria2 = filter.Criteria2,
                    On = filter.On,
                    Operator = (int)filter.Operator
                };
                list.Add(rule);
            }
            return JsonConvert.SerializeObject(list);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetPivotTableInfo(Microsoft.Office.Interop.Excel.Worksheet o, Range s)
        {
            // Any COM failure anywhere in the read, such as s having no PivotTable, returns "[]"
            // instead of the serialized info object.
            try
            {
                var info = new DataSchamaPivotTable();
                PivotTable pivotTable = s.PivotTable;

                info.SheetName = s.Worksheet.Name;
                // The other arguments are left Missing, so Excel uses its defaults and gives an
                // absolute A1 address such as "$A$3:$C$10".
                info.RangeName = s.get_Address(Type.Missing, Type.Missing,
                    XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                info.SourceType = (int)pivotTable.PivotCache().SourceType;
                info.SourceData = pivotTable.SourceData;
                info.Name = pivotTable.Name;
                info.Version = (int)pivotTable.Version;
                info.ColumnGrand = pivotTable.ColumnGrand;
                info.RowGrand = pivotTable.RowGrand;
                info.SubtotalHiddenPageItems = pivotTable.SubtotalHiddenPageItems;
                info.InGridDropZones = pivotTable.InGridDropZones;
                info.LayoutRowDefault = (int)pivotTable.LayoutRowDefault;
                info.DisplayFieldCaptions = pivotTable.DisplayFieldCaptions;
                info.ShowDrillIndicators = pivotTable.ShowDrillIndicators;
                info.SortUsingCustomLists = pivotTable.SortUsingCustomLists;
                info.DisplayContextTooltips = pivotTable.DisplayContextTooltips;
                info.SortUsingCustomLists = pivotTable.SortUsingCustomLists;
                info.DisplayImmediateItems = pivotTable.DisplayImmediateItems;
                info.FieldListSortAscending = pivotTable.FieldListSortAscending;
                info.ShowValuesRow = pivotTable.ShowValuesRow;

                // With no argument PivotFields returns every field, so RowFields receives all
                // fields whatever their orientation; Orientation is kept as an int so consumers
                // can tell them apart.
                PivotFields pivotFields = pivotTable.PivotFields();
                info.RowFields = new List<PivotFieldInfo>();
                foreach (PivotField pivotField in pivotFields)
                {

                    var pivotFieldInfo = new PivotFieldInfo
                    {
                        Name = pivotField.Name,
                        Orientation = (int)pivotField.Orientation,
                        ShowAllItems = pivotField.ShowAllItems,
                        Formula = this.GetPivotFieldValue<string>(pivotField, "Formula"),
                        Caption = pivotField.Caption
                    };
                    try
                    {
                        // DataRange is round-tripped through JSON into bool[]. If that fails, the
                        // field gets an empty array, so one odd field does not abort the whole
                        // pivot read.
                        string dataRangeJson = JsonConvert.SerializeObject(pivotField.DataRange);
                        pivotFieldInfo.ObjDataJsons = JsonConvert.DeserializeObject<bool[]>(dataRangeJson);
                    }
                    catch (Exception)
                    {
                        pivotFieldInfo.ObjDataJsons = new bool[] { };
                    }
                    // These properties are read by name through GetPivotFieldValue rather than by
                    // direct property access.
                    pivotFieldInfo.EnableMultiplePageItems = this.GetPivotFieldValue<bool>(pivotField, "EnableMultiplePageItems");
                    pivotFieldInfo.Calculation = this.GetPivotFieldValue<int>(pivotField, "Calculation");
                    pivotFieldInfo.Function = this.GetPivotFieldValue<int?>(pivotField, "Function");
                    pivotFieldInfo.NumberFromat = this.GetPivotFieldValue<string>(pivotField, "NumberFormat");

                    info.RowFields.Add(pivotFieldInfo);

                }

                return JsonConvert.SerializeObject(info);
            }
            catch (Exception)
            {

                return "[]";
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IExcel.WriteCell(string workbook, string sheet, int row, string column, string content)
        {
            // The column letters and the row number are concatenated, for example "B" and 5 give
            // "B5", and the whole content string goes into that one cell.
            CheckWorksheetMembershipInWorkbook(workbook, sheet).get_Range(column + row, Type.Missing).Cells.Value = content;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IExcel.WriteRow(string workbook, string sheet, string column, int row, string contents)
        {
            // The items between the tag pair become one cell each, written left to right. The end
            // column is the start index plus the count minus one, so three items from index c fill
            // columns c to c+2.
            object[] items = contents.JsonConvertToArray("<item>", "</item>").ToObjectArray();
            Microsoft.Office.Interop.Excel.Worksheet sheetCach = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            sheetCach.Range[sheetCach.Cells[row, column],
                sheetCach.Cells[row, column.ColumnConvertToInt() + items.Length - 1]].Cells.Value = items;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IExcel.DeleteRow(string workbook, string sheet, string mode, int row, int startRow, int lastRow, string rows)
        {
            Microsoft.Office.Interop.Excel.Worksheet sheetCach = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            // Only "All", "Not Exist" and "Specify" act; any other mode leaves the sheet
            // untouched.
            switch (mode)
            {
                case "All":
                    ((Worksheet)sheetCach).get_Range(string.Format("{0}:{0}", row), Type.Missing).EntireRow.Delete(Type.Missing);
                    break;
                case "Not Exist":
                    // Deleting the EntireRow of a one-column range from startRow to lastRow removes
                    // those entire rows.
                    sheetCach.Range[sheetCach.Cells[startRow, 1], sheetCach.Cells[lastRow, 1]].EntireRow.Delete();
                    break;
                case "Specify":
                    ((Worksheet)sheetCach).get_Range(rows.ConvertRangeString(), Type.Missing).Delete(Type.Missing);
                    break;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IExcel.WriteColumn(string workbook, string sheet, string column, int row, string contents)
        {
            object[] items = contents.JsonConvertToArray("<item>", "</item>").ToObjectArray();
            Microsoft.Office.Interop.Excel.Worksheet sheetCach = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            // The end row is row plus the count minus one, so row 4 with three items covers rows 4
            // to 6. Transpose turns the one-dimensional array, which Excel treats as a row, into a
            // vertical array. Without it, every cell would receive the first item.
            sheetCach.Range[sheetCach.Cells[row, column], sheetCach.Cells[items.Length + (row - 1), column]].Value =
                sheetCach.Application.WorksheetFunction.Transpose(items);
        }
    }
}
