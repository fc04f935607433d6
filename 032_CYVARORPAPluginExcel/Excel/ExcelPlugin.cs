using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// The entry class of the "Excel" plugin package: one action per <see cref="IExcel"/> member.
    /// New and Open pick the implementation (visible "false" works on the file in process through
    /// <see cref="NonVisualExcel"/>, anything else drives Excel or WPS through <see cref="VisualExcel"/>;
    /// Load attaches to a workbook open in Excel) and remember it under the workbook's path, which
    /// names the workbook in every later action. Out values are returned; several as one JSON object.
    /// </summary>
    public class ExcelPlugin
    {
        /// <summary>
        /// Static, so every instance, the earlier ones included, shares one map; ignoring case,
        /// "C:\Book.xlsx" and "c:\book.xlsx" are the same entry.
        /// </summary>
        private static readonly Dictionary<string, IExcel> Workbooks = new Dictionary<string, IExcel>(StringComparer.OrdinalIgnoreCase);

        public ExcelPlugin()
        {
            // Each construction replaces Instance; the property initializer's own instance holds
            // it until the loader creates one, so Instance is never null.
            Instance = this;
        }

        /// <summary>The instance the loader created last.</summary>
        public static ExcelPlugin Instance { get; private set; } = new ExcelPlugin();

        /// <summary>Forgets a closed workbook.</summary>
        public void Remove(string key) => Workbooks.Remove(key);

        /// <summary>
        /// The implementation holding the workbook (VisualExcel also under the new path a SaveAs gave
        /// it); an unknown workbook goes to NonVisualExcel, whose own error answers.
        /// </summary>
        private static IExcel Of(string workbook) =>
            workbook == null ? NonVisualExcel.Instance
            : Workbooks.TryGetValue(workbook, out IExcel excel) ? excel
            : VisualExcel.Context.Holds(workbook) ? VisualExcel.Instance : NonVisualExcel.Instance;

        /// <summary>
        /// Always VisualExcel, whatever workbooks are open; there is no workbook to route by.
        /// </summary>
        public string GetExcelRule(string componentId) => VisualExcel.Instance.GetExcelRule(componentId);

        public string Loop(string workbook, string sheet, int startRow, int endRow, string startColumn, string endColumn, int regionType)
        {
            // The implementation fills an out string and the action returns it unchanged; every
            // read below works the same way.
            Of(workbook).Loop(out string dicContent, workbook, sheet, startRow, endRow, startColumn, endColumn, regionType);
            return dicContent;
        }

        public string GetShapes(string workbook, string sheet, string path, string range)
        {
            Of(workbook).GetShapes(out string dicShapes, workbook, sheet, path, range);
            return dicShapes;
        }

        /// <summary>
        /// From here on only the workbook argument picks the implementation, a null one always
        /// NonVisualExcel; all other arguments pass through unchanged.
        /// </summary>
        public void WriteCell(string workbook, string sheet, int row, string column, string content) => Of(workbook).WriteCell(workbook, sheet, row, column, content);

        public void WriteRow(string workbook, string sheet, string column, int row, string contents) => Of(workbook).WriteRow(workbook, sheet, column, row, contents);

        public void DeleteRow(string workbook, string sheet, string mode, int row, int startRow, int lastRow, string rows) => Of(workbook).DeleteRow(workbook, sheet, mode, row, startRow, lastRow, rows);

        public void WriteColumn(string workbook, string sheet, string column, int row, string contents) => Of(workbook).WriteColumn(workbook, sheet, column, row, contents);

        public void DeleteColumn(string workbook, string sheet, string mode, string column, string startColumn, string lastColumn, string columns) => Of(workbook).DeleteColumn(workbook, sheet, mode, column, startColumn, lastColumn, columns);

        public void InsertRow(string workbook, string sheet, int index, int count, string contents, int direction) => Of(workbook).InsertRow(workbook, sheet, index, count, contents, direction);

        public void InsertColumn(string workbook, string sheet, int index, int count, string contents, int direction) => Of(workbook).InsertColumn(workbook, sheet, index, count, contents, direction);

        public void Hide(string workbook, string sheet, string mode, string range, string rows, string columns) => Of(workbook).Hide(workbook, sheet, mode, range, rows, columns);

        public void InsertPicture(string workbook, string sheet, string path, int row, string column, float left, float top, int width, int height) => Of(workbook).InsertPicture(workbook, sheet, path, row, column, left, top, width, height);

        public void DeletePicture(string workbook, string sheet, string name) => Of(workbook).DeletePicture(workbook, sheet, name);

        public void WriteRange(string workbook, string sheet, int row, string column, string contents) => Of(workbook).WriteRange(workbook, sheet, row, column, contents);

        public void SelectRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range) => Of(workbook).SelectRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);

        public void SelectRangeV2(string workbook, string sheet, string range) => Of(workbook).SelectRangeV2(workbook, sheet, range);

        public void ClearRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range) => Of(workbook).ClearRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, mode, type, range);

        public void ClearRangeV2(string workbook, string sheet, string range, string mode) => Of(workbook).ClearRangeV2(workbook, sheet, range, mode);

        public void DeleteRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range) => Of(workbook).DeleteRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, mode, type, range);

        public void DeleteRangeV2(string workbook, string sheet, string range, string mode) => Of(workbook).DeleteRangeV2(workbook, sheet, range, mode);

        public void SetRangeBackground(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range) => Of(workbook).SetRangeBackground(workbook, sheet, startColumn, startRow, lastColumn, lastRow, color, type, range);

        public void SetRangeBackgroundV2(string workbook, string sheet, string range, string color) => Of(workbook).SetRangeBackgroundV2(workbook, sheet, range, color);

        public void SetRangeFont(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range) => Of(workbook).SetRangeFont(workbook, sheet, startColumn, startRow, lastColumn, lastRow, color, type, range);

        public void SetRangeFontV2(string workbook, string sheet, string range, string color) => Of(workbook).SetRangeFontV2(workbook, sheet, range, color);

        public string CopyRange(string workbook, string sheet, string mode, string column, int row, int startRow, int lastRow, string startColumn, string lastColumn, string startColumn2, int startRow2, string lastColumn2, int lastRow2)
        {
            Of(workbook).CopyRange(workbook, sheet, mode, column, row, startRow, lastRow, startColumn, lastColumn, startColumn2, startRow2, lastColumn2, lastRow2, out string arrayRet);
            return arrayRet;
        }

        public void PastRange(string workbook, string sheet, string column, string row) => Of(workbook).PastRange(workbook, sheet, column, row);

        public string DeleteDuplicates(string workbook, string sheet, string columns, string header)
        {
            Of(workbook).DeleteDuplicates(workbook, sheet, columns, header, out string numRet);
            return numRet;
        }

        public void SetWidth(string workbook, string sheet, string columns, float width) => Of(workbook).SetWidth(workbook, sheet, columns, width);

        public void SetHeight(string workbook, string sheet, string rows, float height) => Of(workbook).SetHeight(workbook, sheet, rows, height);

        public void SetCellBackground(string workbook, string sheet, string column, int row, string color) => Of(workbook).SetCellBackground(workbook, sheet, column, row, color);

        public void SetCellFont(string workbook, string sheet, string column, int row, string color) => Of(workbook).SetCellFont(workbook, sheet, column, row, color);

        public string Filter(string workbook, string sheet, string column, string condition, string criteria, string on_header)
        {
            Of(workbook).Filter(workbook, sheet, column, condition, criteria, on_header, out List<int> lineNum, out List<JArray> arrayRet);
            // The anonymous type's member names become the JSON keys,
            // {"lineNum":[…],"arrayRet":[…]}, so renaming a local changes what callers read.
            return JsonConvert.SerializeObject(new { lineNum, arrayRet });
        }

        public void RunMacro(string workbook, string script, string args, int mode, string code) => Of(workbook).RunMacro(workbook, script, args, mode, code);

        public void AutoFill(string workbook, string sheet, string sourceRange, string destination) => Of(workbook).AutoFill(workbook, sheet, sourceRange, destination);

        public string ReadCell(string workbook, string sheet, string column, string row)
        {
            Of(workbook).ReadCell(out string strCell, workbook, sheet, column, row);
            return strCell;
        }

        public string ReadRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range)
        {
            Of(workbook).ReadRange(out string arrayRet, workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            return arrayRet;
        }

        public string ReadRangeV2(string workbook, string sheet, string range)
        {
            Of(workbook).ReadRangeV2(out string arrayRet, workbook, sheet, range);
            return arrayRet;
        }

        public string ReadRow(string workbook, string sheet, int rowIndex)
        {
            Of(workbook).ReadRow(out string arrayRet, workbook, sheet, rowIndex);
            return arrayRet;
        }

        public string ReadColumn(string workbook, string sheet, string columnName)
        {
            Of(workbook).ReadColumn(out string arrayRet, workbook, sheet, columnName);
            return arrayRet;
        }

        public string ReadRowCount(string workbook, string sheet, string range, string column)
        {
            // Counts come back as text, in whatever form the implementation writes them.
            Of(workbook).ReadRowCount(out string numRet, workbook, sheet, range, column);
            return numRet;
        }

        public string ReadColumnCount(string workbook, string sheet, string range, int row)
        {
            Of(workbook).ReadColumnCount(out string numRet, workbook, sheet, range, row);
            return numRet;
        }

        public string GetEmptyCell(string workbook, string sheet, string range, string column, int row)
        {
            Of(workbook).GetEmptyCell(out string firstCell, workbook, sheet, range, column, row);
            return firstCell;
        }

        public string GetLastEmptyCell(string workbook, string sheet, string range, string column, int row)
        {
            Of(workbook).GetLastEmptyCell(out string lastCell, workbook, sheet, range, column, row);
            return lastCell;
        }

        public string GetEditRange(string workbook, string sheet)
        {
            Of(workbook).GetEditRange(workbook, sheet, out int startRowNum, out string startColumn, out int endRowNum, out string endColumn);
            // Keys are the local names: startRowNum, startColumn, endRowNum, endColumn.
            return JsonConvert.SerializeObject(new { startRowNum, startColumn, endRowNum, endColumn });
        }

        public string Search(string workbook, string sheet, string mode, string option, string range, string input, string replace, bool wholeWord, string matchRange, int outType)
        {
            Of(workbook).Search(workbook, sheet, mode, option, range, input, replace, wholeWord, matchRange, outType, out string output);
            return output;
        }

        public string New(string path, string name, string software, string visible, string maximize)
        {
            // Only the exact lowercase "false" picks NonVisualExcel; "False", an empty string or
            // null drive Excel or WPS.
            IExcel excel = visible == "false" ? NonVisualExcel.Instance : VisualExcel.Instance;
            excel.New(out string workbook, path, name, software, visible, maximize);
            // Keyed by the path the implementation reports, not by the arguments; a workbook
            // already known under that path, in any case, is re-pointed to this implementation.
            Workbooks[workbook] = excel;
            return workbook;
        }

        public string Open(string file, string software, string visible, string maximize, string password1, string password2)
        {
            // Same choice and same keying as New.
            IExcel excel = visible == "false" ? NonVisualExcel.Instance : VisualExcel.Instance;
            excel.Open(out string workbook, file, software, visible, maximize, password1, password2);
            Workbooks[workbook] = excel;
            return workbook;
        }

        public string Load(string file)
        {
            // Load always attaches through VisualExcel, whatever the workbook was opened with.
            VisualExcel.Instance.Load(out string workbook, file);
            Workbooks[workbook] = VisualExcel.Instance;
            return workbook;
        }

        public void Save(string workbook, string close) => Of(workbook).Save(workbook, close);

        /// <summary>
        /// The new path is not added to the map; Of still reaches it through
        /// VisualExcel.Context.Holds, or else through the fallback to NonVisualExcel.
        /// </summary>
        public void SaveAs(string workbook, string path, string name, string close, string cover) => Of(workbook).SaveAs(workbook, path, name, close, cover);

        /// <summary>
        /// Closing does not drop the map entry here; only Remove does, and until then Of keeps
        /// routing the path to the same implementation.
        /// </summary>
        public void Close(string workbook, string save, string close) => Of(workbook).Close(workbook, save, close);

        public void Export(string workbook, string option, string path, string name, string cover) => Of(workbook).Export(workbook, option, path, name, cover);

        public void Encrypt(string workbook, string password1, string password2) => Of(workbook).Encrypt(workbook, password1, password2);

        public string GetPath(string workbook)
        {
            Of(workbook).GetPath(out string strPath, workbook);
            return strPath;
        }

        public void Insert(string workbook, string name, string position) => Of(workbook).Insert(workbook, name, position);

        public string GetName(string workbook, string range)
        {
            Of(workbook).GetName(out string strName, workbook, range);
            return strName;
        }

        public void Rename(string workbook, string sheet, string newSheet) => Of(workbook).Rename(workbook, sheet, newSheet);

        public void Copy(string workbook, string sheet, string newSheet) => Of(workbook).Copy(workbook, sheet, newSheet);

        public void Active(string workbook, string mode, string sheet, int index) => Of(workbook).Active(workbook, mode, sheet, index);

        public void Delete(string workbook, string sheet) => Of(workbook).Delete(workbook, sheet);

        public void Move(string workbook, string sheet, string mode, int index, string name, string option, string position) => Of(workbook).Move(workbook, sheet, mode, index, name, option, position);

        public void InsertPivotTable(string workbook, string rule) => Of(workbook).InsertPivotTable(workbook, rule);

        public void InsertPivotView(string workbook, string rule) => Of(workbook).InsertPivotView(workbook, rule);
    }
}
