/*
 * Edits Excel worksheets through Office interop by deleting, inserting and hiding rows and
 * columns, and by adding or removing pictures. Each method first gets its target sheet from
 * CheckWorksheetMembershipInWorkbook and then works on that sheet's Range or Shapes objects. The
 * insert methods turn each "[[RN]]" marker into a line break, parse the text, insert blank rows or
 * columns, and then fill them with values.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        
        void IExcel.DeleteColumn(string workbook, string sheet, string mode, string column, string startColumn, string lastColumn, string columns)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);

            // Only the three listed mode strings do anything; any other mode returns without
            // changing the sheet.
            if (mode == "单列")
                worksheet.Range[column + ":" + column].Delete();
            else if (mode == "多列")
                worksheet.Range[startColumn + ":" + lastColumn].Columns.Delete();
            else if (mode == "不规则")
                worksheet.Range[columns.ToColumnsAddress()].Delete();
            return;
        }

        void IExcel.InsertRow(string workbook, string sheet, int index, int count, string contents, int direction)
        {
            contents = contents.Replace("[[RN]]", "\r\n");

            Worksheet REWORKSHEET = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            // The insert position is shifted by direction, so index 5 with direction 1 inserts at
            // row 6.
            int index_ = index + direction;
            Action action = () => InsertRows(REWORKSHEET, index_, count);
            if (count == 1)
            {
                // The text is parsed before the insert runs, so a parse that throws leaves the
                // sheet unchanged.
                var _ = contents.SplitWithStr().ToArray();
                action();
                // One row is filled from column 1 across as many columns as there are items, so
                // three items fill A to C of the new row.
                REWORKSHEET.Range[REWORKSHEET.Cells[index_, 1], REWORKSHEET.Cells[index_, _.Length]].Value = _;
            }
            else
            {
                var _ = contents.ToArray<object[,]>();
                action();
                // The written block covers rows index_ to index_ + count - 1 and as many columns
                // as the second dimension of the parsed array.
                REWORKSHEET.Range[REWORKSHEET.Cells[index_, 1], REWORKSHEET.Cells[index_ + count - 1, _.GetLength(1)]].Value = _;
            }
        }

        void IExcel.InsertColumn(string workbook, string sheet, int index, int count, string contents, int direction)
        {
            Worksheet rows = CheckWorksheetMembershipInWorkbook(workbook, sheet);

            contents = contents.Replace("[[RN]]", "\r\n");
            int num = index + direction;
            Action action = () => InsertColumns(rows, num, count);
            if (count == 1)
            {
                var _ = contents.SplitWithStr().ToArray();
                action();
                // Transpose turns the one-dimensional array into a vertical range, so the items
                // run down rows 1 to Length of the new column.
                rows.Range[rows.Cells[1, num], rows.Cells[_.Length, num]].Value = rows.Application.WorksheetFunction.Transpose(_);
                return;
            }
            var _2 = contents.ToArray<object[,]>();
            action();

            // The last column is num plus the smaller of count and the array's row count, minus
            // one. For example, num 3, count 5 and 2 array rows give num2 = 4.
            int num2 = ((count > _2.GetLength(0)) ? (num + _2.GetLength(0)) : (num + count)) - 1;
            // After the transpose, each array row becomes one column of the inserted block.
            rows.Range[rows.Cells[1, num], rows.Cells[_2.GetLength(1), num2]].Value = rows.Application.WorksheetFunction.Transpose(_2);
        }

        void IExcel.Hide(string workbook, string sheet, string mode, string range, string rows, string columns)
        {
            Worksheet wsheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            // Any mode other than "Visible" makes flag true, and that value is what gets assigned
            // to Hidden, so "Visible" shows the rows or columns and every other mode hides them.
            bool flag = !mode.Equals("Visible");
            // Only the exact string "行" selects rows; every other value hides or shows columns.
            if (range.Equals("行"))
            {
                object[] array = rows.SplitWithStr();
                for (var i = 0; i < array.Length; i++)
                    wsheet.Range[string.Format("{0}:{1}", array[i], array[i])].EntireRow.Hidden = flag;
            }
            else
            {
                object[] array2 = columns.SplitWithStr();
                for (var i = 0; i < array2.Length; i++)
                    wsheet.Range[string.Format("{0}:{1}", array2[i], array2[i])].EntireColumn.Hidden = flag;
            }
        }

        void IExcel.InsertPicture(string workbook, string sheet, string path, int row, string column, float left, float top, int width, int height)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            string absolutePath = Extensions.GetAbsolutePath(null, path);
            Range range = worksheet.Range[string.Format("{0}{1}", column, row)];
            // The left and top values are offsets in points, added to the anchor cell's own
            // position.
            float left2 = left + (float)(double)range.Left;
            float top2 = top + (float)(double)range.Top;
            // msoFalse for LinkToFile and msoTrue for SaveWithDocument embed the image in the
            // workbook instead of linking to the file.
            worksheet.Shapes.AddPicture(absolutePath, MsoTriState.msoFalse, MsoTriState.msoTrue, left2, top2, width, height);
        }


        void IExcel.DeletePicture(string workbook, string sheet, string name)
        {
            Worksheet worksheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            Microsoft.Office.Interop.Excel.Shape shape = null;
            foreach (Microsoft.Office.Interop.Excel.Shape shape2 in worksheet.Shapes)
            {
                // The name has ".png" removed before the comparison, and because the loop never
                // breaks, the last matching shape is the one deleted.
                if (shape2.Name == name.Replace(".png", ""))
                {
                    shape = shape2;
                }
            }
            if (shape == null)
            {
                throw new ErrorException("图片【" + name + "】不存在");
            }
            shape.Delete();
        } 
    }
}
