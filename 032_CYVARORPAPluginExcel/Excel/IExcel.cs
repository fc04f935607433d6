using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// The Excel operations, implemented by <see cref="VisualExcel"/> (a running Excel or WPS) and
    /// <see cref="NonVisualExcel"/> (files in process). Workbooks are named by their full path.
    /// </summary>
    public interface IExcel
    {
        string GetExcelRule(string componentId);
        /// <summary>
        /// Results come back through out parameters, placed first in some members and last in
        /// others, so match each signature rather than a pattern.
        /// </summary>
        void Loop(out string dicContent, string workbook, string sheet, int startRow, int endRow, string startColumn, string endColumn, int regionType);
        void GetShapes(out string dicShapes, string workbook, string sheet, string path, string range);
        void WriteCell(string workbook, string sheet, int row, string column, string content);
        void WriteRow(string workbook, string sheet, string column, int row, string contents);
        void DeleteRow(string workbook, string sheet, string mode, int row, int startRow, int lastRow, string rows);
        void WriteColumn(string workbook, string sheet, string column, int row, string contents);
        void DeleteColumn(string workbook, string sheet, string mode, string column, string startColumn, string lastColumn, string columns);
        void InsertRow(string workbook, string sheet, int index, int count, string contents, int direction);
        void InsertColumn(string workbook, string sheet, int index, int count, string contents, int direction);
        void Hide(string workbook, string sheet, string mode, string range, string rows, string columns);
        void InsertPicture(string workbook, string sheet, string path, int row, string column, float left, float top, int width, int height);
        void DeletePicture(string workbook, string sheet, string name);
        void WriteRange(string workbook, string sheet, int row, string column, string contents);
        /// <summary>
        /// Each member with separate start and last rows and columns has a V2 twin that takes a
        /// single range text instead.
        /// </summary>
        void SelectRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range);
        void SelectRangeV2(string workbook, string sheet, string range);
        void ClearRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range);
        void ClearRangeV2(string workbook, string sheet, string range, string mode);
        void DeleteRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range);
        void DeleteRangeV2(string workbook, string sheet, string range, string mode);
        /// <summary>
        /// Here the bounds go column before row, unlike SelectRange, ClearRange and DeleteRange,
        /// which take the row first.
        /// </summary>
        void SetRangeBackground(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range);
        void SetRangeBackgroundV2(string workbook, string sheet, string range, string color);
        void SetRangeFont(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range);
        void SetRangeFontV2(string workbook, string sheet, string range, string color);
        void CopyRange(string workbook, string sheet, string mode, string column, int row, int startRow, int lastRow, string startColumn, string lastColumn, string startColumn2, int startRow2, string lastColumn2, int lastRow2, out string arrayRet);
        void PastRange(string workbook, string sheet, string column, string row);
        void DeleteDuplicates(string workbook, string sheet, string columns, string header, out string numRet);
        void SetWidth(string workbook, string sheet, string columns, float width);
        void SetHeight(string workbook, string sheet, string rows, float height);
        /// <summary>
        /// Column comes before row here, while WriteCell takes row before column.
        /// </summary>
        void SetCellBackground(string workbook, string sheet, string column, int row, string color);
        void SetCellFont(string workbook, string sheet, string column, int row, string color);
        void Filter(string workbook, string sheet, string column, string condition, string criteria, string on_header, out List<int> lineNum, out List<JArray> arrayRet);
        void RunMacro(string workbook, string script, string args, int mode, string code);
        void AutoFill(string workbook, string sheet, string sourceRange, string destination);
        /// <summary>
        /// Row is text here but an int in WriteCell and ReadRow.
        /// </summary>
        void ReadCell(out string strCell, string workbook, string sheet, string column, string row);
        void ReadRange(out string arrayRet, string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range);
        void ReadRangeV2(out string arrayRet, string workbook, string sheet, string range);
        void ReadRow(out string arrayRet, string workbook, string sheet, int rowIndex);
        void ReadColumn(out string arrayRet, string workbook, string sheet, string columnName);
        void ReadRowCount(out string numRet, string workbook, string sheet, string range, string column);
        void ReadColumnCount(out string numRet, string workbook, string sheet, string range, int row);
        void GetEmptyCell(out string firstCell, string workbook, string sheet, string range, string column, int row);
        void GetLastEmptyCell(out string lastCell, string workbook, string sheet, string range, string column, int row);
        void GetEditRange(string workbook, string sheet, out int startRowNum, out string startColumn, out int endRowNum, out string endColumn);
        void Search(string workbook, string sheet, string mode, string option, string range, string input, string replace, bool wholeWord, string matchRange, int outType, out string output);
        /// <summary>
        /// The workbook text given back by New, Open and Load is what every other member takes as
        /// workbook.
        /// </summary>
        void New(out string workbook, string path, string name, string software, string visible, string maximize);
        void Open(out string workbook, string file, string software, string visible, string maximize, string password1, string password2);
        void Load(out string workbook, string file);
        /// <summary>
        /// Yes/no choices such as close and cover are passed as text; Close defaults both of its
        /// flags to "否".
        /// </summary>
        void Save(string workbook, string close);
        void SaveAs(string workbook, string path, string name, string close, string cover);
        void Close(string workbook, string save = "否", string close = "否");
        void Export(string workbook, string option, string path, string name, string cover);
        void Encrypt(string workbook, string password1, string password2);
        void GetPath(out string strPath, string workbook);
        void Insert(string workbook, string name, string position);
        void GetName(out string strName, string workbook, string range);
        void Rename(string workbook, string sheet, string newSheet);
        void Copy(string workbook, string sheet, string newSheet);
        void Active(string workbook, string mode, string sheet, int index);
        void Delete(string workbook, string sheet);
        void Move(string workbook, string sheet, string mode, int index, string name, string option, string position);
        /// <summary>
        /// NonVisualExcel always throws WinAutoOperationException for both pivot members; the rule
        /// is JSON in the shape of InPivotParameter.
        /// </summary>
        void InsertPivotTable(string workbook, string rule);
        void InsertPivotView(string workbook, string rule);
    }
}
