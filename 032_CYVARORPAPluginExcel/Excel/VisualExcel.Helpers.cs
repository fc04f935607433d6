using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Office.Interop.Excel;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel
    {
        /// <summary>规则对话框选定规则后的检查（GetExcelRule 按规则类型加入）。</summary>
        private event Func<Worksheet, Range, string> _onCheck;

        /// <summary>
        /// 按软件取得 Excel 应用：WPS 由 "Ket.Application" 创建，其他由 Excel 互操作的 Application
        /// （其 CoClass 即 "Excel.Application"）创建。
        /// </summary>
        private Application GetXlApp(string software) => software == "WPS" ? GetApp_WPS() : new Application();

        /// <summary>
        /// 按完整路径查找已打开的工作簿：先在本插件打开的工作簿中找，再到运行对象表中找。
        /// </summary>
        private bool IsExistsWorkbook(string file, out Workbook wb)
        {
            // The comparison ignores case, and the workbooks this plugin opened are checked before
            // any other running instance.
            wb = wbDic.Values.FirstOrDefault(book => string.Equals(book.FullName, file, StringComparison.OrdinalIgnoreCase));
            if (wb != null)
            {
                return true;
            }
            // A failed call or a missing table counts as not open rather than as an error.
            if (GetRunningObjectTable(0, out IRunningObjectTable rot) != 0 || rot == null)
            {
                return false;
            }
            rot.EnumRunning(out IEnumMoniker monikers);
            var moniker = new IMoniker[1];
            // One moniker is fetched per call; Next returns 0 only while it filled the slot.
            while (monikers.Next(1, moniker, IntPtr.Zero) == 0)
            {
                rot.GetObject(moniker[0], out object running);
                // Entries that are not workbooks, such as other applications' documents, are
                // skipped.
                if (running is Workbook book && string.Equals(book.FullName, file, StringComparison.OrdinalIgnoreCase))
                {
                    wb = book;
                    return true;
                }
            }
            return false;
        }

        /// <summary>是否由本实现打开着该工作簿（另存为后工作簿换用新路径）。</summary>
        internal bool Holds(string workbook) => wbDic.ContainsKey(workbook);

        /// <summary>在第 index 行插入 count 个整行。</summary>
        private void InsertRows(Worksheet sheet, int index, int count) =>
            sheet.Range[$"{index}:{index + count - 1}"].EntireRow.Insert(XlInsertShiftDirection.xlShiftDown);

        /// <summary>在第 index 列插入 count 个整列。</summary>
        private void InsertColumns(Worksheet sheet, int index, int count) =>
            sheet.Range[sheet.Cells[1, index], sheet.Cells[1, index + count - 1]].EntireColumn.Insert(XlInsertShiftDirection.xlShiftToRight);

        /// <summary>公式规则：选区的地址。</summary>
        private string CheckFormula(Worksheet o, Range s) => s.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

        /// <summary>颜色规则：选区的填充色。</summary>
        private string CheckColor(Worksheet o, Range s) => Convert.ToString(s.Interior.Color);

        /// <summary>正则规则：选区第一个单元格的文本。</summary>
        private string CheckRegex(Worksheet o, Range s) => Convert.ToString(s.Cells[1, 1].get_Value(Type.Missing));

        /// <summary>条件规则：选区第一个单元格的文本。</summary>
        private string CheckCondition(Worksheet o, Range s) => Convert.ToString(s.Cells[1, 1].get_Value(Type.Missing));
    }
}
