/*
 * Runs workbook and worksheet operations on in-memory spreadsheet documents, with no visible Excel
 * window. New and Open create or load a workbook and register it in a dictionary under its full
 * file path. That path is the handle every later call passes, and Close disposes and unregisters
 * the workbook. Most sheet-level operations resolve their sheet through FindWorksheet, then turn
 * 1-based row numbers and column letters into the library's 0-based indices. Read results return
 * as JSON strings with certain separator tokens swapped for Text constants. CopyRange stores a
 * range in selectedRange for the next PastRange, and the V2 methods parse one range string before
 * forwarding to their older counterparts through Instance.
 */
using DevExpress.Spreadsheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CYVARO.RPA.WinAutomation.CommonUtility.Extension;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class NonVisualExcel : IExcel
    {
        /// <summary>
        /// Instance and Context expose one lazily created object. Lazy&lt;T&gt; with its default
        /// mode builds it at most once, even when first accessed from several threads.
        /// </summary>
        public static IExcel Instance => Context;
        public static NonVisualExcel Context => _context.Value;
        private static readonly Lazy<NonVisualExcel> _context = new Lazy<NonVisualExcel>(() => new NonVisualExcel());

        /// <summary>
        /// Open workbooks keyed by the full file path that New or Open returned. Save, Close and
        /// Open's reopen check use the key itself as the file path.
        /// </summary>
        private Dictionary<string, Workbook> workbooks = new Dictionary<string, Workbook>();
        /// <summary>
        /// Holds the range captured by the last successful CopyRange until PastRange consumes it
        /// and sets it back to null. It is a single field for the whole object, not one per
        /// workbook.
        /// </summary>
        private CellRange selectedRange;

        public NonVisualExcel()
        {
        }

        /// <summary>
        /// 查找工作簿内的指定工作表。
        /// </summary>
        /// <param name="workbookId">工作簿名。</param>
        /// <param name="sheetName">工作表名。</param>
        /// <returns>工作表。</returns>
        private Worksheet FindWorksheet(string workbookId, string sheetName)
        {
            // Blank or whitespace sheet names are rejected, so no command falls back to the active
            // sheet. A workbookId that is not a registered key fails earlier, in the dictionary
            // indexer, with KeyNotFoundException.
            if (string.IsNullOrWhiteSpace(sheetName)) throw new WinAutoOperationException(Text.工作表命令排除不支持活动工作表);
            if (!workbooks[workbookId].Worksheets.Contains(sheetName)) throw new WinAutoOperationException(Text.工作表命令排除不存在的工作表 + sheetName + Text.工作表命令排除不存在的工作表2);
            return workbooks[workbookId].Worksheets[sheetName];
        }

        #region 区域操作
        /// <summary>
        /// 根据输入参数确定区域，兼容老区域操作接口，接受传统行列区域参数。
        /// </summary>
        /// <param name="workbookId">工作簿名。</param>
        /// <param name="sheetName">工作表名。</param>
        /// <param name="startRow">起始行。</param>
        /// <param name="startColumn">起始列。</param>
        /// <param name="lastRow">结束行。</param>
        /// <param name="lastColumn">结束列。</param>
        /// <param name="type">类型，为0时使用行列参数，否则使用区域参数。</param>
        /// <param name="range">作为excel的A1:F5这种区域语法。</param>
        /// <returns>区域。</returns>
        private CellRange InferRange(string workbookId, string sheetName, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range)
        {
            // The sheet lookup sits outside the try block, so a missing sheet keeps its own
            // message rather than being reported as an invalid address.
            Worksheet sheet = FindWorksheet(workbookId, sheetName);
            try
            {
                CellRange cr;
                // Type 0 builds the address from the separate row and column parameters, written
                // last corner first. For example, lastColumn "F", lastRow 5, startColumn "A" and
                // startRow 1 give "F5:A1". Any other type uses the range text as given.
                if (type == 0)
                {
                    cr = sheet[string.Format("{0}{1}:{2}{3}", lastColumn, lastRow, startColumn, startRow)];
                }
                else
                {
                    cr = sheet[range];
                }

                return cr;
            }
            catch (Exception)
            {
                // Any failure while parsing the address is reported as the same invalid-address
                // operation error, whatever the library threw.
                throw new WinAutoOperationException(Text.非法的区域地址);
            }
        }

        /// <summary>
        /// 根据索引来查询工作表。
        /// </summary>
        /// <param name="workbookId">工作簿名。</param>
        /// <param name="sheetIndex">工作表索引。</param>
        /// <returns>工作表。</returns>
        private Worksheet FindWorksheetByIndex(string workbookId, int sheetIndex)
        {
            // sheetIndex is 1-based. For a workbook with 3 sheets, index 3 maps to Worksheets[2],
            // and 0 or 4 are rejected before any lookup.
            if (sheetIndex - 1 < 0 || sheetIndex > workbooks[workbookId].Worksheets.Count) throw new WinAutoOperationException(Text.索引指向的工作表不存在);
            return workbooks[workbookId].Worksheets[sheetIndex - 1];
        }

        /// <summary>
        /// 获得一个区域的内容。
        /// </summary>
        /// <param name="range">区域。</param>
        /// <returns>区域内容。</returns>
        private object[,] GetRangeContents(CellRange range)
        {
            // The array is sized to the range and filled row by row. range[row, column] is
            // relative to the range's top-left cell, so [0,0] is its first cell, not A1.
            object[,] contents = new object[range.RowCount, range.ColumnCount];
            for (var row = 0; row < range.RowCount; row++)
            {
                for (var column = 0; column < range.ColumnCount; column++)
                {
                    contents[row, column] = ((CellRange)range[row, column]).Value.GetValue();
                }
            }

            return contents;
        }

        /// <summary>
        /// 获得一个范围的内容。
        /// </summary>
        /// <param name="sheet">工作表。</param>
        /// <param name="row">行。</param>
        /// <param name="columns">列。</param>
        /// <param name="len">长度。</param>
        /// <returns>内容。</returns>
        private string GetContents(Worksheet sheet, int row, object[] columns, int len)
        {
            // Concatenates, without separators, the values of the listed columns in one row,
            // giving a key for row comparison.
            StringBuilder sb = new StringBuilder();
            foreach (object column in columns)
            {
                // Columns are 1-based numbers in any object form whose ToString parses as int. The
                // row read is row + len (0-based). For example, row 0, len 1 and columns [1, 3]
                // read A2 and C2.
                var v = ((CellRange)sheet[row + len, int.Parse(column.ToString()) - 1]).Value.GetValue();
                sb.Append(v);
            }

            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// This host has no rule support, so the call always fails.
        /// </summary>
        string IExcel.GetExcelRule(string componentId)
        {
            throw new WinAutoOperationException(Text.宿主不支持);
        }

        /// <summary>
        /// Returns row or column data as a JSON dictionary. Rows are keyed by 1-based row number,
        /// and columns by column letter.
        /// </summary>
        void IExcel.Loop(out string dicContent, string workbook, string sheet, int startRow, int endRow, string startColumn, string endColumn, int regionType)
        {
            Worksheet sourceWorksheet = FindWorksheet(workbook, sheet);
            CellRange sourceUsedRange = sourceWorksheet.GetUsedRange();

            dicContent = null;

            switch (regionType)
            {
                // Type 1 takes rows startRow to endRow across the used range's columns. The
                // FromLTRB arguments are 0-based, hence the - 1 on both rows.
                case 1:
                    {
                        Dictionary<string, object[]> dic = new Dictionary<string, object[]>();
                        CellRange cellRange = sourceWorksheet.Range.FromLTRB(sourceUsedRange.LeftColumnIndex, startRow - 1, sourceUsedRange.RightColumnIndex, endRow - 1);
                        for (int i = 0; i < cellRange.RowCount; i++)
                        {
                            object[] objArray = new object[cellRange.ColumnCount];
                            for (int j = 0; j < cellRange.ColumnCount; j++)
                            {
                                objArray[j] = ((CellRange)cellRange[i, j]).Value.GetValue();
                            }
                            // Keys count up from startRow. For example, startRow 3 and endRow 5
                            // give keys "3", "4" and "5", each holding that row's values left to
                            // right.
                            dic.Add((i + startRow).ToString(), objArray);
                        }
                        dicContent = JsonConvert.SerializeObject(dic);
                        break;
                    }
                case 2:
                    {
                        Dictionary<string, object[]> dic = new Dictionary<string, object[]>();
                        // Case 2 takes the columns startColumn to endColumn from row 1 down to the
                        // used range's last row.
                        CellRange cellRange = sourceWorksheet[startColumn + "1:" + endColumn + (sourceUsedRange.BottomRowIndex + 1)];
                        for (int i = 0; i < cellRange.ColumnCount; i++)
                        {
                            object[] objArray = new object[cellRange.RowCount];
                            for (int j = 0; j < cellRange.RowCount; j++)
                            {
                                objArray[j] = ((CellRange)cellRange[j, i]).Value.GetValue();
                            }
                            // Each key is the column letter found by offsetting startColumn's
                            // number by i. For example, startColumn "B" gives keys "B", "C" and so
                            // on, each holding that column's values from row 1 downward.
                            dic.Add((startColumn.ToNumber() + i).NumberToColumn(), objArray);
                        }
                        dicContent = JsonConvert.SerializeObject(dic);
                        break;
                    }
                // Type 3 reads the exact rectangle startColumn+startRow to endColumn+endRow, keyed
                // by row number like type 1.
                case 3:
                    {
                        Dictionary<string, object[]> dic = new Dictionary<string, object[]>();
                        CellRange cellRange = sourceWorksheet[$"{startColumn}{startRow}:{endColumn}{endRow}"];
                        for (int i = 0; i < cellRange.RowCount; i++)
                        {
                            object[] objArray = new object[cellRange.ColumnCount];
                            for (int j = 0; j < cellRange.ColumnCount; j++)
                            {
                                objArray[j] = ((CellRange)cellRange[i, j]).Value.GetValue();
                            }
                            dic.Add((i + startRow).ToString(), objArray);
                        }
                        dicContent = JsonConvert.SerializeObject(dic);
                        break;
                    }
                // Type 4 reads the whole used range. Keys add TopRowIndex + 1, so a used range
                // beginning at sheet row 3 has first key "3", not "1".
                case 4:
                    {
                        Dictionary<string, object[]> dic = new Dictionary<string, object[]>();
                        for (int i = 0; i < sourceUsedRange.RowCount; i++)
                        {
                            object[] objArray = new object[sourceUsedRange.ColumnCount];
                            for (int j = 0; j < sourceUsedRange.ColumnCount; j++)
                            {
                                objArray[j] = ((CellRange)sourceUsedRange[i, j]).Value.GetValue();
                            }
                            dic.Add((i + sourceUsedRange.TopRowIndex + 1).ToString(), objArray);
                        }
                        dicContent = JsonConvert.SerializeObject(dic);
                        break;
                    }
                // Any other region type is rejected without producing output.
                default:
                    throw new WinAutoOperationException(Text.区域类型不合法);
            }
        }

        /// <summary>
        /// Saves each picture anchored in the chosen row or column as a .png under path, and
        /// returns the saved paths as a JSON array.
        /// </summary>
        void IExcel.GetShapes(out string dicShapes, string workbook, string sheet, string path, string range)
        {
            Worksheet sheets = FindWorksheet(workbook, sheet);
            List<string> paths = new List<string>();
            foreach (Picture picture in sheets.Pictures)
            {
                // The file name is the picture name with "Picture" removed. For example, "Picture
                // 3" becomes " 3.png" inside path.
                string pictureName = Path.Combine(path, picture.Name.Replace("Picture", "") + ".png");//拼图片的新地址
                // A range that parses as an integer is a 1-based row number, compared with the
                // anchor cell's 0-based RowIndex. Any other text is a column letter, converted
                // with ToNumber and compared with ColumnIndex + 1.
                if (int.TryParse(range, out int result))
                {//纯数字（行）
                    if (picture.TopLeftCell.RowIndex == result - 1)
                    {//是选中行
                        picture.ExportToImage().NativeImage.Save(pictureName);//保存图片
                        paths.Add(pictureName);
                    }
                }
                else
                {//列
                    if (picture.TopLeftCell.ColumnIndex + 1 == range.ToNumber())
                    {//是选中列
                        picture.ExportToImage().NativeImage.Save(pictureName);//保存图片
                        paths.Add(pictureName);
                    }
                }
            }

            dicShapes = JsonConvert.SerializeObject(paths);
        }

        void IExcel.WriteCell(string workbook, string sheet, int row, string column, string content)
        {
            //选择当前的工作表。
            Worksheet sheets = FindWorksheet(workbook, sheet);

            // The address is column letter then row number, for example "C" and 4 give "C4".
            // SetValueFromText lets the library convert the text into a typed cell value rather
            // than storing it as a plain string.
            sheets[$"{column}{row}"].SetValueFromText(content);
        }

        void IExcel.WriteRow(string workbook, string sheet, string column, int row, string contents)
        {
            // The public entry resolves the sheet, and the private overload does the writing so
            // that InsertRow can reuse it on a sheet it already holds.
            WriteRow(FindWorksheet(workbook, sheet), column, row, contents);
        }

        private void WriteRow(Worksheet sheet, string column, int row, string contents)
        {
            // contents is split into a one-dimensional array by ToJsonArray, using the Text row
            // and column separators.
            object[] contentr = contents.ToJsonArray(Text.行分隔, Text.列分隔);
            // Cells are written rightward from the start column. For example, column "C", row 2
            // and three values fill C2, D2 and E2. The row and column numbers are both reduced by
            // 1 for the 0-based indexer.
            int columnStart = column.ToNumber();

            for (int i = 0; i < contentr.Length; i++)
            {
                ((CellRange)sheet[row - 1, i + columnStart - 1]).SetValueFromText(contentr[i].ToString());
            }
        }

        void IExcel.DeleteRow(string workbook, string sheet, string mode, int row, int startRow, int lastRow, string rows)
        {
            Worksheet sheets = FindWorksheet(workbook, sheet);
            switch (mode)
            {
                // "single" deletes one 1-based row, "range" deletes the whole rows startRow to
                // lastRow (address "3:5" for 3 and 5), and "multi" deletes the address that
                // FromJsonArray builds from the rows JSON. Any other mode leaves the sheet
                // unchanged.
                case "single":
                    sheets.Rows[row - 1].Delete();
                    break;
                case "range":
                    sheets[$"{startRow}:{lastRow}"].Delete();
                    break;
                case "multi":
                    sheets.Range[rows.FromJsonArray()].Delete();
                    break;
                default:
                    break;
            }
        }

        void IExcel.WriteColumn(string workbook, string sheet, string column, int row, string contents)
        {
            WriteColumn(FindWorksheet(workbook, sheet), column, row, contents);
        }

        private void WriteColumn(Worksheet sheet, string column, int row, string contents)
        {
            // The same splitting as WriteRow, but the values go downward. For example, column "B",
            // row 4 and three values fill B4, B5 and B6.
            object[] contentr = contents.ToJsonArray(Text.行分隔, Text.列分隔);
            for (int i = 0; i < contentr.Length; i++)
            {
                ((CellRange)sheet.Cells[$"{column}{row + i}"]).SetValueFromText(contentr[i].ToString());
            }
        }

        void IExcel.DeleteColumn(string workbook, string sheet, string mode, string column, string startColumn, string lastColumn, string columns)
        {
            Worksheet sheets = FindWorksheet(workbook, sheet);
            switch (mode)
            {
                // Column deletions mirror DeleteRow: "single" builds "C:C", "range" builds "B:D",
                // and "multi" uses the address from ToJsonStringArray. Unknown modes do nothing.
                case "single":
                    sheets.Range[column + ":" + column].Delete();
                    break;
                case "range":
                    sheets.Range[startColumn + ":" + lastColumn].Delete();
                    break;
                case "multi":
                    sheets.Range[columns.ToJsonStringArray()].Delete();
                    break;
                default:
                    break;
            }
        }

        void IExcel.InsertRow(string workbook, string sheet, int index, int count, string contents, int direction)
        {
            // The caller's Text row and column separators are swapped for Text.换行符 and Text.分隔符
            // before the contents are split.
            contents = contents.Replace(Text.行分隔, Text.换行符).Replace(Text.列分隔, Text.分隔符);
            Worksheet sheets = FindWorksheet(workbook, sheet);

            // direction 0 inserts before row index and 1 inserts after it. For example, index 4
            // and direction 1 insert at 0-based position 4, so the first new row is sheet row 5,
            // which is where the values are written.
            sheets.Rows.Insert(index + direction - 1, count);
            // A single new row is filled from column A through WriteRow. Several rows are parsed
            // as a 2D array whose row i goes to sheet row index + direction + i, starting at
            // column A.
            if (count == 1)
            {
                WriteRow(sheets, "A", index + direction, contents);
            }
            else
            {
                object[,] contentr = contents.To2DArray<object[,]>();
                for (int i = 0; i < contentr.GetLength(0); i++)
                {
                    for (int j = 0; j < contentr.GetLength(1); j++)
                    {
                        ((CellRange)sheets.Rows[index + direction + i - 1][j]).SetValueFromText(contentr[i, j].ToString());
                    }
                }
            }
        }

        void IExcel.InsertColumn(string workbook, string sheet, int index, int count, string contents, int direction)
        {
            contents = contents.Replace(Text.行分隔, Text.换行符).Replace(Text.列分隔, Text.分隔符);
            Worksheet sheets = FindWorksheet(workbook, sheet);
            // Works like InsertRow but with columns. For example, index 2 and direction 0 insert
            // at 0-based column 1, so the new column is B.
            sheets.Columns.Insert(index + direction - 1, count);
            if (count == 1)
            {
                // A single new column is filled downward from row 1 through WriteColumn, using the
                // new column's letter.
                WriteColumn(sheets, (index + direction).NumberToColumn(), 1, contents);
            }
            else
            {
                // For several columns, array row i fills new column index + direction + i from row
                // 1 down. Array rows beyond count are dropped by the break, so only freshly
                // inserted columns are written.
                object[,] contentr = contents.To2DArray<object[,]>();
                for (int i = 0; i < contentr.GetLength(0); i++)
                {
                    if (i >= count)
                    {
                        break;
                    }

                    for (int j = 0; j < contentr.GetLength(1); j++)
                    {
                        ((CellRange)sheets.Columns[index + direction + i - 1][j]).SetValueFromText(contentr[i, j].ToString());
                    }
                }
            }
        }

        void IExcel.Hide(string workbook, string sheet, string mode, string range, string rows, string columns)
        {
            Worksheet sheets = FindWorksheet(workbook, sheet);
            // The visible flag comes only from comparing mode with "显示". Every other mode hides.
            bool visible = mode.Equals("显示");
            if (range.Equals("行"))
            {
                // In row mode, the rows JSON lists 1-based row numbers, each reduced by 1.
                // Otherwise the columns JSON lists letters, converted with ToNumber.
                object[] ids = rows.ToJsonArray();
                for (int i = 0; i < ids.Length; i++)
                {
                    sheets.Rows[int.Parse(ids[i].ToString()) - 1].Visible = visible;
                }
            }
            else
            {
                object[] ids = columns.ToJsonArray();
                for (int i = 0; i < ids.Length; i++)
                {
                    sheets.Columns[ids[i].ToString().ToNumber() - 1].Visible = visible;
                }
            }
        }

        void IExcel.InsertPicture(string workbook, string sheet, string path, int row, string column, float left, float top, int width, int height)
        {
            Worksheet sheets = FindWorksheet(workbook, sheet);
            // CustomMap called on a null string turns the given path into the full file path that
            // is loaded.
            string pathNew = ((string)null).CustomMap(path);
            // The picture is placed at the named cell, for example "D5".
            Picture pic = sheets.Pictures.AddPicture(pathNew, sheets.Cells[$"{column}{row}"]);
            // The unit is set to points before sizing, so width and height are read as points.
            // This also changes the unit for the whole workbook.
            sheets.Workbook.Unit = DocumentUnit.Point;
            pic.Width = width;
            pic.Height = height;
        }

        void IExcel.DeletePicture(string workbook, string sheet, string name)
        {
            // The "Picture " prefix is stripped before the lookup, and the first picture with the
            // remaining name is deleted. A null lookup result becomes the not-found error below.
            Picture picture = FindWorksheet(workbook, sheet).Pictures.GetPicturesByName(name.Replace("Picture ", ""))?[0];
            if (picture == null)
            {
                throw new WinAutoOperationException(Text.图片命令并不存在的图片 + name + Text.图片命令并不存在的图片2);
            }

            picture.Delete();
        }

        void IExcel.WriteRange(string workbook, string sheet, int row, string column, string contents)
        {
            // The NewRow and NewColumn tokens become newline and tab before To2DArray parses the
            // text into rows and columns.
            object[,] contentr = contents.Replace("NewRow", "\n").Replace("NewColumn", "\t").To2DArray<object[,]>();
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // The block is written from the given corner. For example, row 2, column "B" and a 2x2
            // array fill B2, C2, B3 and C3.
            int columnStart = column.ToNumber();
            for (int i = 0; i < contentr.GetLength(0); i++)
            {
                for (int j = 0; j < contentr.GetLength(1); j++)
                {
                    ((CellRange)worksheet[row - 1 + i, columnStart - 1 + j]).SetValueFromText(contentr[i, j].ToString());
                }
            }
        }

        void IExcel.SelectRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // InferRange repeats the sheet lookup. Assigning Selection marks the range as the
            // sheet's selection.
            CellRange cellRange = this.InferRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            worksheet.Selection = cellRange;
        }

        void IExcel.SelectRangeV2(string workbook, string sheet, string range)
        {
            // ParseRange yields, in order: type, start row, start column, last row, last column
            // and the raw range text. The call reorders these to fit SelectRange's parameters.
            Tuple<int, int, string, int, string, string> tuple = range.ParseRange();
            // Instance is the shared lazily created object, so the forwarded call acts on that
            // object's workbooks.
            Instance.SelectRange(workbook, sheet, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, tuple.Item1, tuple.Item6);
        }

        void IExcel.ClearRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range)
        {
            CellRange cellRange = this.InferRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            // Contents are always cleared. Formats are cleared too only when mode is exactly
            // "true".
            cellRange.ClearContents();
            if (mode.Equals("true"))
            {
                cellRange.ClearFormats();
            }
        }

        void IExcel.ClearRangeV2(string workbook, string sheet, string range, string mode)
        {
            Tuple<int, int, string, int, string, string> tuple = range.ParseRange();
            Instance.ClearRange(workbook, sheet, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, mode, tuple.Item1, tuple.Item6);
        }

        void IExcel.DeleteRange(string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, string mode, int type, string range)
        {
            CellRange cellRange = this.InferRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            // Each mode text picks how the surrounding cells close the gap. An unknown mode
            // deletes nothing.
            switch (mode)
            {
                case "上方单元格":
                    cellRange.Delete(DeleteMode.ShiftCellsUp);
                    break;
                case "左方单元格":
                    cellRange.Delete(DeleteMode.ShiftCellsLeft);
                    break;
                case "整行":
                    cellRange.Delete(DeleteMode.EntireRow);
                    break;
                case "整列":
                    cellRange.Delete(DeleteMode.EntireColumn);
                    break;
                default:
                    break;
            }
        }

        void IExcel.DeleteRangeV2(string workbook, string sheet, string range, string mode)
        {
            Tuple<int, int, string, int, string, string> tuple = range.ParseRange();
            Instance.DeleteRange(workbook, sheet, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, mode, tuple.Item1, tuple.Item6);
        }

        void IExcel.SetRangeBackground(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range)
        {
            CellRange cellRange = this.InferRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            // The fill change is made between BeginUpdateFormatting and EndUpdateFormatting, so it
            // is applied to the whole range when EndUpdateFormatting is called. ColorMap.Convert
            // turns the color text into a color.
            DevExpress.Spreadsheet.Formatting formatting = cellRange.BeginUpdateFormatting();
            formatting.Fill.BackgroundColor = ColorMap.Convert(color);
            cellRange.EndUpdateFormatting(formatting);
        }

        void IExcel.SetRangeBackgroundV2(string workbook, string sheet, string range, string color)
        {
            Tuple<int, int, string, int, string, string> tuple = range.ParseRange();
            // SetRangeBackground takes the column before the row, so Item3 and Item2 are passed
            // swapped compared with SelectRangeV2.
            Instance.SetRangeBackground(workbook, sheet, tuple.Item3, tuple.Item2, tuple.Item5, tuple.Item4, color, tuple.Item1, tuple.Item6);
        }

        void IExcel.SetRangeFont(string workbook, string sheet, string startColumn, int startRow, string lastColumn, int lastRow, string color, int type, string range)
        {
            CellRange cellRange = this.InferRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            DevExpress.Spreadsheet.Formatting formatting = cellRange.BeginUpdateFormatting();
            // Same begin and end formatting pattern as the background setter, applied to the font
            // color.
            formatting.Font.Color = ColorMap.Convert(color);
            cellRange.EndUpdateFormatting(formatting);
        }

        void IExcel.SetRangeFontV2(string workbook, string sheet, string range, string color)
        {
            Tuple<int, int, string, int, string, string> tuple = range.ParseRange();
            Instance.SetRangeFont(workbook, sheet, tuple.Item3, tuple.Item2, tuple.Item5, tuple.Item4, color, tuple.Item1, tuple.Item6);
        }

        void IExcel.CopyRange(string workbook, string sheet, string mode, string column, int row, int startRow, int lastRow, string startColumn, string lastColumn, string startColumn2, int startRow2, string lastColumn2, int lastRow2, out string arrayRet)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // cr starts as the used range. The "整个表" mode copies it as is, and the other modes
            // replace it. The "单行" and "单列" addresses take their far edge from the used range's
            // right column or bottom row.
            CellRange cr = worksheet.GetUsedRange();
            switch (mode)
            {
                case "单个单元格":
                    cr = worksheet[$"{column}{row}"];
                    // A single cell is returned as a one-element JSON array.
                    arrayRet = new object[] { cr.Value.GetValue() }.SerializeObject();
                    break;
                case "单行":
                    cr = worksheet[$"{startRow}:{(cr.RightColumnIndex + 1).NumberToColumn()}{lastRow}"];
                    arrayRet = GetRangeContents(cr).SerializeObject();
                    break;
                case "单列":
                    cr = worksheet[$"{startColumn}:{lastColumn}{cr.BottomRowIndex + 1}"];
                    arrayRet = GetRangeContents(cr).SerializeObject();
                    break;
                case "区域":
                    cr = worksheet[$"{startColumn2}{startRow2}:{ lastColumn2}{lastRow2}"];
                    arrayRet = GetRangeContents(cr).SerializeObject();
                    break;
                case "整个表":
                    arrayRet = GetRangeContents(cr).SerializeObject();
                    break;
                default:
                    // Unknown modes throw before selectedRange is touched, so an earlier copy
                    // stays available for pasting.
                    throw new WinAutoOperationException(Text.复制区域命令不合法);
            }

            // The serialized array's separator tokens are swapped for the Text row and column
            // separators, as ReadRange does.
            arrayRet = arrayRet.Replace(Text.多维数组分隔, Text.行分隔);
            arrayRet = arrayRet.Replace(Text.多维数组分隔2, Text.列分隔);

            // Keeps the copied range for PastRange. Note that it is the range object, not a
            // snapshot of its values, that is kept.
            selectedRange = cr;
        }

        void IExcel.PastRange(string workbook, string sheet, string column, string row)
        {
            // A paste with no preceding successful CopyRange is rejected.
            if (selectedRange == null)
            {
                throw new WinAutoOperationException(Text.没有将区域复制无法粘贴);
            }

            // Values and formatting (PasteSpecial.All) are copied with the target cell, for
            // example "B" + "3", as the top-left corner.
            FindWorksheet(workbook, sheet)[column + row].CopyFrom(selectedRange, PasteSpecial.All);
            // Clearing the field allows only one paste per copy.
            selectedRange = null;
        }

        void IExcel.DeleteDuplicates(string workbook, string sheet, string columns, string header, out string numRet)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);//根据旧表名选择工作表
            CellRange usedRange = worksheet.GetUsedRange();//获取当前工作表的区域

            object[] columnIndexs = columns.ToJsonArray();//获取要对比列参数
            List<int> list = new List<int>();//需删除的行列表
            // With a header, every compared row is shifted down by one, so row index i reads sheet
            // row i + 1 and the header is never compared.
            int start = header.Equals("true") ? 1 : 0;

            for (int i = 0; i < usedRange.RowCount; i++)
            {//遍历每一行

                // Rows already marked as duplicates are not used as a base, so each group of equal
                // rows keeps its first row and marks the later ones.
                if (list.Contains(i))
                {
                    continue;//如果已经存在上个行对比中，则直接跳过
                }

                for (int j = i + 1; j < usedRange.RowCount; j++)
                {//按列名对比后续行
                    string first = GetContents(worksheet, i, columnIndexs, start);//获取某行内容
                    string second = GetContents(worksheet, j, columnIndexs, start);//获取后续行内容
                    // A row whose concatenated key is empty is never treated as a base for
                    // duplicates.
                    if (string.IsNullOrEmpty(first))
                    {
                        continue;
                    }

                    if (first == second)
                    {
                        list.Add(j);//如果重复则加入行列表
                    }
                }
            }

            if (list.Count > 0)
            {
                // All marked indices are deleted in one call. The indices count from the first
                // compared row, so each becomes its 1-based sheet row (index + start + 1) in the
                // multi-row address.
                worksheet.Range[JsonConvert.SerializeObject(list.Select(o => o + start + 1)).FromJsonArray()].Delete();//删除重复行删除行
            }

            // Returns the number of rows marked and deleted, as text.
            numRet = list.Count().ToString();//返回删除重复行数
        }

        void IExcel.SetWidth(string workbook, string sheet, string columns, float width)
        {
            // An empty value, or one containing "整个表", sets the sheet's default column width.
            // Otherwise width is set on the columns addressed by the JSON list.
            if (string.IsNullOrWhiteSpace(columns) || columns.Contains("整个表"))
            {
                FindWorksheet(workbook, sheet).DefaultColumnWidthInCharacters = width;
            }
            else
            {
                FindWorksheet(workbook, sheet)[columns.ToJsonStringArray()].ColumnWidthInCharacters = width;
            }
        }

        void IExcel.SetHeight(string workbook, string sheet, string rows, float height)
        {
            // The unit is set to points first, so height is taken in points for both the default
            // and per-row cases.
            FindWorksheet(workbook, sheet).Workbook.Unit = DocumentUnit.Point;
            if (string.IsNullOrWhiteSpace(rows) || rows.Contains("整个表"))
            {
                FindWorksheet(workbook, sheet).DefaultRowHeight = height;
            }
            else
            {
                FindWorksheet(workbook, sheet)[rows.FromJsonArray()].RowHeight = height;
            }
        }

        void IExcel.SetCellBackground(string workbook, string sheet, string column, int row, string color)
        {
            // Single-cell variant of SetRangeBackground, with the address built from column letter
            // and row number.
            CellRange cellRange = FindWorksheet(workbook, sheet)[$"{column}{row}"];
            DevExpress.Spreadsheet.Formatting formatting = cellRange.BeginUpdateFormatting();
            formatting.Fill.BackgroundColor = ColorMap.Convert(color);
            cellRange.EndUpdateFormatting(formatting);
        }

        void IExcel.SetCellFont(string workbook, string sheet, string column, int row, string color)
        {
            // Single-cell variant of SetRangeFont.
            CellRange cellRange = FindWorksheet(workbook, sheet)[$"{column}{row}"];
            DevExpress.Spreadsheet.Formatting formatting = cellRange.BeginUpdateFormatting();
            formatting.Font.Color = ColorMap.Convert(color);
            cellRange.EndUpdateFormatting(formatting);
        }

        void IExcel.Filter(string workbook, string sheet, string column, string condition, string criteria, string on_header, out List<int> lineNum, out List<JArray> arrayRet)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);//根据旧表名选择工作表
            CellRange in_range = worksheet.GetUsedRange();//获取当前工作表的区域
            List<int> out_range = new List<int>();
            List<JArray> out_value = new List<JArray>();
            // Only "否" keeps row 1 in the scan. Any other value treats it as a header and starts
            // at 0-based row 1.
            int start = on_header == "否" ? 0 : 1;
            // The criteria arrive as JSON and are deserialized into Criteria objects. The Filter
            // extension on the cell text decides, together with condition, whether a row matches.
            List<Criteria> criterias = JsonConvert.DeserializeObject<List<Criteria>>(criteria);

            for (int i = start; i < in_range.RowCount; i++)
            {//遍历每一行
                string value = string.Empty;
                if (worksheet[$"{column}{i + 1}"] != null)
                {
                    value = worksheet[$"{column}{i + 1}"].Value.ToString();
                }

                if (value.Filter(condition, criterias))
                {
                    // Matches are recorded as 1-based row numbers. The row's values are read from
                    // column A up to the used range's column count.
                    out_range.Add(i + 1);
                    List<object> values = new List<object>();
                    //存行数据
                    for (int j = 0; j < in_range.ColumnCount; j++)
                    {
                        values.Add(((CellRange)worksheet[i, j]).Value.GetValue());
                    }

                    out_value.Add(new JArray(values));
                }
            }

            lineNum = out_range;
            arrayRet = out_value;
        }

        void IExcel.RunMacro(string workbook, string script, string args, int mode, string code)
        {
            // Macros need a live Excel instance, so this mode rejects them.
            throw new WinAutoOperationException(Text.非界面操作不支持执行宏);
        }

        void IExcel.AutoFill(string workbook, string sheet, string sourceRange, string destination)
        {
            // Auto fill is likewise rejected in this mode.
            throw new WinAutoOperationException(Text.非界面操作不支持自动填充);
        }

        void IExcel.ReadCell(out string strCell, string workbook, string sheet, string column, string row)
        {
            // Bypasses FindWorksheet, so its blank-name and missing-sheet messages do not apply.
            // An unknown workbook key throws KeyNotFoundException.
            strCell = workbooks[workbook].Worksheets[sheet][column + row].Value.GetValue().ToString();
        }

        void IExcel.ReadRange(out string arrayRet, string workbook, string sheet, int startRow, string startColumn, int lastRow, string lastColumn, int type, string range)
        {
            CellRange cellRange = this.InferRange(workbook, sheet, startRow, startColumn, lastRow, lastColumn, type, range);
            // The range is read as a 2D array, serialized, and its separator tokens are swapped as
            // in CopyRange.
            arrayRet = GetRangeContents(cellRange).SerializeObject();
            arrayRet = arrayRet.Replace(Text.多维数组分隔, Text.行分隔);
            arrayRet = arrayRet.Replace(Text.多维数组分隔2, Text.列分隔);
        }

        void IExcel.ReadRangeV2(out string arrayRet, string workbook, string sheet, string range)
        {
            Tuple<int, int, string, int, string, string> tuple = range.ParseRange();
            Instance.ReadRange(out arrayRet, workbook, sheet, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, tuple.Item1, tuple.Item6);
        }

        void IExcel.ReadRow(out string arrayRet, string workbook, string sheet, int rowIndex)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // The array runs from column A to the used range's right edge. For example, a used
            // range C2:E9 gives five entries, A to E, for the 1-based rowIndex.
            object[] arr = new object[(worksheet.GetUsedRange().RightColumnIndex + 1)];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = ((CellRange)worksheet[rowIndex - 1, i]).Value.GetValue();
            }

            arrayRet = JsonConvert.SerializeObject(arr);
            arrayRet = arrayRet.Replace(Text.多维数组分隔, Text.行分隔);
            arrayRet = arrayRet.Replace(Text.多维数组分隔2, Text.列分隔);
        }

        void IExcel.ReadColumn(out string arrayRet, string workbook, string sheet, string columnName)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // The array runs from row 1 to the used range's bottom row, in the column given by
            // letter.
            object[] arr = new object[(worksheet.GetUsedRange().BottomRowIndex + 1)];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = ((CellRange)worksheet[i, columnName.ToNumber() - 1]).Value.GetValue();
            }

            arrayRet = JsonConvert.SerializeObject(arr);
            arrayRet = arrayRet.Replace(Text.多维数组分隔, Text.行分隔);
            arrayRet = arrayRet.Replace(Text.多维数组分隔2, Text.列分隔);
        }

        void IExcel.ReadRowCount(out string numRet, string workbook, string sheet, string range, string column)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // In "区域" mode, counts the span from the first to the last non-blank cell in the
            // column. For example, ["", "a", "", "b"] gives 3 - 1 + 1 = 3.
            if (range.Equals("区域"))
            {
                string arrayRet;
                Instance.ReadColumn(out arrayRet, workbook, sheet, column);
                List<string> arr = JsonConvert.DeserializeObject<List<string>>(arrayRet);
                int lastIndexOf = arr.FindLastIndex(o => !string.IsNullOrWhiteSpace(o));
                int firstIndexOf = arr.FindIndex(o => !string.IsNullOrWhiteSpace(o));
                // Both indexes are -1 only when every cell is blank, so a sum of -2 reports 0.
                if (lastIndexOf + firstIndexOf == -2)
                {
                    numRet = "0";
                }
                else
                {
                    numRet = (lastIndexOf - firstIndexOf + 1).ToString();
                }
            }
            else
            {
                int rowCount = worksheet.GetUsedRange().RowCount;
                numRet = rowCount.ToString();
                // A used range of one row may be empty. A serialized row of length 2 or less (just
                // "[]") is reported as 0 instead of 1.
                if (rowCount == 1)
                {
                    string strArray;
                    Instance.ReadRow(out strArray, workbook, sheet, 1);
                    if (strArray.Length <= 2)
                    {
                        numRet = "0";
                    }
                }
            }
        }

        void IExcel.ReadColumnCount(out string numRet, string workbook, string sheet, string range, int row)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            // Same span rule as ReadRowCount, applied across one row to count columns.
            if (range.Equals("区域"))
            {
                string arrayRet;
                Instance.ReadRow(out arrayRet, workbook, sheet, row);
                List<string> arr = JsonConvert.DeserializeObject<List<string>>(arrayRet);
                int lastIndexOf = arr.FindLastIndex(o => !string.IsNullOrWhiteSpace(o));
                int firstIndexOf = arr.FindIndex(o => !string.IsNullOrWhiteSpace(o));
                if (lastIndexOf + firstIndexOf == -2)
                {
                    numRet = "0";
                }
                else
                {
                    numRet = (lastIndexOf - firstIndexOf + 1).ToString();
                }
            }
            else
            {
                int columnCount = worksheet.GetUsedRange().ColumnCount;
                numRet = columnCount.ToString();
                // A single used column is checked by reading column A. If its serialized form is 2
                // characters or fewer, the count is 0.
                if (columnCount == 1)
                {
                    string arrayRet;
                    Instance.ReadColumn(out arrayRet, workbook, sheet, "A");
                    if (arrayRet.Length <= 2)
                    {
                        numRet = "0";
                    }
                }
            }
        }

        void IExcel.GetEmptyCell(out string firstCell, string workbook, string sheet, string range, string column, int row)
        {
            // Called only so that a missing sheet fails with FindWorksheet's message before the
            // reads below.
            _ = FindWorksheet(workbook, sheet);
            if (range.Equals("区域"))
            {
                string arrayRet;
                Instance.ReadRow(out arrayRet, workbook, sheet, row);

                List<string> arr = JsonConvert.DeserializeObject<List<string>>(arrayRet);

                // The first blank entry is turned into a 1-based position and then a column
                // letter. For example, ["x", "", "y"] gives "B". With no blank entry the next
                // column after the data is returned, so ["x", "y"] gives "C".
                int firstIndexOf = arr.FindIndex(o => string.IsNullOrWhiteSpace(o)) + 1;
                firstCell = (firstIndexOf == 0 ? arr.Count + 1 : firstIndexOf).NumberToColumn();
            }
            else
            {
                string arrayRet;
                Instance.ReadColumn(out arrayRet, workbook, sheet, column);

                List<string> arr = JsonConvert.DeserializeObject<List<string>>(arrayRet);
                int firstIndexOf = arr.FindIndex(o => string.IsNullOrWhiteSpace(o)) + 1;
                // The column variant returns a 1-based row number as text, by the same rule.
                firstCell = $"{(firstIndexOf == 0 ? arr.Count + 1 : firstIndexOf)}";
            }
        }

        void IExcel.GetLastEmptyCell(out string lastCell, string workbook, string sheet, string range, string column, int row)
        {
            _ = FindWorksheet(workbook, sheet);
            if (range.Equals("区域"))
            {
                string arrayRet;
                Instance.ReadRow(out arrayRet, workbook, sheet, row);

                List<string> arr = JsonConvert.DeserializeObject<List<string>>(arrayRet);

                // The result is the cell after the last non-blank one. For example, ["x", "", "y",
                // ""] has last index 2, giving position 3 and result "D". An all-blank row gives
                // "A".
                int lastIndexOf = arr.FindLastIndex(o => !string.IsNullOrWhiteSpace(o)) + 1;
                lastCell = (lastIndexOf == 0 ? 1 : lastIndexOf + 1).NumberToColumn();
            }
            else
            {
                string arrayRet;
                Instance.ReadColumn(out arrayRet, workbook, sheet, column);

                List<string> arr = JsonConvert.DeserializeObject<List<string>>(arrayRet);

                int lastIndexOf = arr.FindLastIndex(o => !string.IsNullOrWhiteSpace(o)) + 1;
                // Column variant. For example, non-blank rows up to row 5 give "6", and an
                // all-blank column gives "1".
                lastCell = $"{(lastIndexOf == 0 ? 1 : lastIndexOf + 1)}";
            }
        }

        void IExcel.GetEditRange(string workbook, string sheet, out int startRowNum, out string startColumn, out int endRowNum, out string endColumn)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            CellRange cellRange = worksheet.GetUsedRange();
            // The used range's 0-based bounds are turned into 1-based row numbers and column
            // letters. For example, a used range covering B2:D7 returns 2, "B", 7 and "D".
            startRowNum = cellRange.TopRowIndex + 1;
            startColumn = (cellRange.LeftColumnIndex + 1).NumberToColumn();
            endRowNum = cellRange.BottomRowIndex + 1;
            endColumn = (cellRange.RightColumnIndex + 1).NumberToColumn();
        }

        void IExcel.Search(string workbook, string sheet, string mode, string option, string range, string input, string replace, bool wholeWord, string matchRange, int outType, out string output)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            StringBuilder stringBuilder = new StringBuilder();
            CellRange used;
            CellRange cellArea = worksheet.GetUsedRange();

            // option picks the cells scanned: a parsed custom range, one row, one column, or the
            // used range. Unknown options fall back to the used range.
            switch (option)
            {
                case "自定义区域":
                    var param = range.ParseRange();
                    used = this.InferRange(workbook, sheet, param.Item2, param.Item3, param.Item4, param.Item5, param.Item1, param.Item6);
                    break;
                case "行":
                    // Option "行" treats range as a row number and scans that row from column A to
                    // the last used column.
                    used = worksheet[$"A{range}:{(cellArea.RightColumnIndex + 1).NumberToColumn()}{range}"];
                    break;
                case "所有行数据":
                    // Option "所有行数据" treats range as a column letter and scans it from row 1 down to
                    // the last used row.
                    used = worksheet[$"{range}1:{range}{cellArea.BottomRowIndex + 1}"];
                    break;
                case "使用区域":
                    used = cellArea;
                    break;
                default:
                    used = cellArea;
                    break;
            }

            stringBuilder.Append("[");
            List<string> pList = new List<string>();
            foreach (Cell cell in used)
            {
                string value = ((CellRange)cell).Value.GetValue().ToString();
                // wholeWord requires the whole cell text to equal input. Otherwise input only
                // needs to appear inside the text.
                if ((wholeWord && value.Equals(input)) || (!wholeWord && value.Contains(input)))
                {
                    // With outType 0 each match is a quoted A1 address. Otherwise it is
                    // ["letter",row]. The matches form a JSON array.
                    pList.Add(outType == 0 ? $"\"{(cell.ColumnIndex + 1).NumberToColumn()}{cell.RowIndex + 1}\"" : $"[\"{(cell.ColumnIndex + 1).NumberToColumn()}\",{cell.RowIndex + 1}]");
                    // In "替换" mode, every occurrence of input inside the matched cell's text is
                    // replaced, and the new text is written back through SetValueFromText.
                    if (mode == "替换")
                    {
                        ((CellRange)cell).SetValueFromText(value.Replace(input, replace));
                    }

                    // "第一个" stops after the first match, so at most one address is returned and
                    // replaced.
                    if (matchRange.Equals("第一个"))
                    {
                        break;
                    }
                }
            }

            stringBuilder.Append(string.Join(",", pList) + "]");
            output = stringBuilder.ToString();
        }

        void IExcel.New(out string workbook, string path, string name, string software, string visible, string maximize)
        {
            // CustomMap joins path and name into the target file path. Missing directories are
            // created before the existence check.
            String pathFull = path.CustomMap(name);
            string directoryName = Path.GetDirectoryName(pathFull);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            if (File.Exists(pathFull))
            {
                throw new WinAutoOperationException(pathFull + Text.由于已经存在故无法创建工作簿);
            }

            // The new empty workbook is saved at once, so the file exists on disk. It is then
            // registered under its path, and that path is returned as the handle.
            Workbook wb = new Workbook();
            wb.SaveDocument(pathFull);
            workbooks[pathFull] = wb;
            workbook = pathFull;
        }

        void IExcel.Open(out string workbook, string file, string software, string visible, string maximize, string password1, string password2)
        {
            file = ((string)null).CustomMap(file);
            if (!File.Exists(file))
            {
                throw new WinAutoOperationException(file + Text.由于文件不存在无法打开工作簿);
            }

            // A file that is already open is closed first without saving (close "false" disposes
            // just that one), so the new load replaces it.
            if (workbooks.ContainsKey(file))
            {
                Instance.Close(file, "false", "false");
            }

            Workbook wb = new Workbook();
            wb.LoadDocument(file);
            // A protected workbook is unprotected with password1, after decoding it with
            // Text.XiaoHu.
            if (wb.IsProtected)
            {
                wb.Unprotect(password1.Decode(Text.XiaoHu));
            }

            workbooks[file] = wb;
            workbook = file;
        }

        void IExcel.Load(out string workbook, string file)
        {
            // Loading is delegated to VisualExcel's instance, and this method does not add the
            // result to this object's dictionary.
            VisualExcel.Instance.Load(out workbook, file);
        }

        void IExcel.Save(string workbook, string close)
        {
            // Unknown keys are ignored without error. Calculate runs first so formula results are
            // current in the saved file. The close argument is not used here.
            if (workbooks.ContainsKey(workbook))
            {
                workbooks[workbook].Calculate();
                workbooks[workbook].SaveDocument(workbook);
            }
        }

        void IExcel.SaveAs(string workbook, string path, string name, string close, string cover)
        {
            // With cover "true", an existing file is deleted first. Otherwise ExistsNameMap
            // supplies the target name to use instead.
            string target = path.CustomMap(name);
            if (File.Exists(target))
            {
                if (cover.Equals("true"))
                {
                    File.Delete(target);
                }
                else
                {
                    target = target.ExistsNameMap();
                }
            }

            // The workbook stays registered under its old key, so a later Save still writes to the
            // original path.
            workbooks[workbook].SaveDocument(target);
        }

        void IExcel.Close(string workbook, string save, string close)
        {
            // save "true" writes only the named workbook, to its key path, before anything is
            // closed.
            if (save.Equals("true"))
            {
                workbooks[workbook].SaveDocument(workbook);
            }

            // close "false" disposes and unregisters only the named workbook. Any other value
            // closes every open workbook, including ones not named.
            if (close.Equals("false"))
            {
                workbooks[workbook].Dispose();
                workbooks.Remove(workbook);
                ExcelPlugin.Instance.Remove(workbook);
            }
            else
            {
                // The loop only disposes workbooks and removes them from ExcelPlugin, and the
                // dictionary is cleared after it ends. Removing entries inside the foreach would
                // throw InvalidOperationException.
                foreach (KeyValuePair<string, Workbook> workbook_ in workbooks)
                {
                    workbooks[workbook_.Key].Dispose();
                    ExcelPlugin.Instance.Remove(workbook_.Key);
                }

                workbooks.Clear();
            }
        }

        void IExcel.Export(string workbook, string option, string path, string name, string cover)
        {
            // The ".pdf" extension is appended when missing, so "report" becomes "report.pdf".
            if (!name.EndsWith(".pdf"))
            {
                name += ".pdf";
            }

            string target = path.CustomMap(name);
            // The overwrite rule is the reverse test of SaveAs: only cover "false" picks a new
            // name, and any other value deletes the existing file.
            if (File.Exists(target))
            {
                if (cover.Equals("false"))
                {
                    target = target.ExistsNameMap();
                }
                else
                {
                    File.Delete(target);
                }
            }

            DevExpress.XtraPrinting.PdfExportOptions options = new DevExpress.XtraPrinting.PdfExportOptions
            {
                ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Medium
            };

            // "整个工作簿" exports every sheet. Any other option exports only the active sheet, by
            // name.
            if (option.Equals("整个工作簿"))
            {
                workbooks[workbook].ExportToPdf(target, options);
            }
            else
            {
                workbooks[workbook].ExportToPdf(target, options, new string[] { workbooks[workbook].Worksheets.ActiveWorksheet.Name });
            }
        }

        void IExcel.Encrypt(string workbook, string password1, string password2)
        {
            Workbook wb = this.workbooks[workbook];
            // A non-empty password1, after decoding with Text.XiaoHu, becomes the open password
            // with Compatible encryption.
            if (!string.IsNullOrEmpty(password1))
            {
                wb.DocumentSettings.Encryption.Type = EncryptionType.Compatible;
                wb.DocumentSettings.Encryption.Password = password1.Decode(Text.XiaoHu);
            }

            if (!string.IsNullOrEmpty(password2))
            {
                // A non-empty password2 sets the write-protection password and also protects the
                // workbook if it is not already protected.
                wb.DocumentSettings.WriteProtection.SetPassword(password2.Decode(Text.XiaoHu));

                if (!wb.IsProtected)
                {
                    // Lock the document.
                    wb.Protect(password2.Decode(Text.XiaoHu), true, false);
                }
            }
        }

        void IExcel.GetPath(out string strPath, string workbook)
        {
            strPath = workbooks[workbook].Path;
        }

        void IExcel.Insert(string workbook, string name, string position)
        {
            Workbook wb = workbooks[workbook];
            if (wb.Worksheets.Contains(name))
            {
                throw new WinAutoOperationException(Text.插入工作表新表名 + name + Text.插入工作表已经存在故无法重复添加);
            }

            // The new sheet is placed next to the active sheet: "之前" puts it at the active sheet's
            // index, and any other value puts it one after.
            int index = wb.Worksheets.ActiveWorksheet.Index;
            if (position.Equals("之前"))
            {
                workbooks[workbook].Worksheets.Insert(index, name);
            }
            else
            {
                workbooks[workbook].Worksheets.Insert(index + 1, name);
            }
        }

        void IExcel.GetName(out string strName, string workbook, string range)
        {
            if (range.Equals("整个工作簿"))
            {
                // Sheet names are returned as a JSON array in workbook order. Otherwise only the
                // active sheet's name is returned, or null if there is none.
                IEnumerable<string> array = workbooks[workbook].Worksheets.Select(o => o.Name);
                strName = JsonConvert.SerializeObject(array);
            }
            else
            {
                strName = workbooks[workbook].Worksheets.ActiveWorksheet?.Name;
            }
        }

        void IExcel.Rename(string workbook, string sheet, string newSheet)
        {
            // The sheet lookup runs first, so a missing sheet is reported before an empty new name
            // is.
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            if (string.IsNullOrEmpty(newSheet))
            {
                throw new WinAutoOperationException(Text.重命名工作表新表名不可为空);
            }

            worksheet.Name = newSheet;
        }

        void IExcel.Copy(string workbook, string sheet, string newSheet)
        {
            Workbook wb = workbooks[workbook];
            if (string.IsNullOrWhiteSpace(newSheet))
            {
                throw new WinAutoOperationException(Text.复制工作表新表名不可为空);
            }

            // The new sheet is added under newSheet, then filled from the source. A missing source
            // therefore fails only after the new sheet has been added.
            wb.Worksheets.Add(newSheet).CopyFrom(FindWorksheet(workbook, sheet));
        }

        void IExcel.Active(string workbook, string mode, string sheet, int index)
        {
            Workbook wb = workbooks[workbook];
            if (mode.Equals("标签"))
            {
                wb.Worksheets.ActiveWorksheet = FindWorksheet(workbook, sheet);
            }
            else
            {
                // Index mode checks for values below 1 here, and FindWorksheetByIndex then rejects
                // values above the sheet count.
                if (index < 1)
                {
                    throw new WinAutoOperationException(Text.索引不可小于1);
                }

                wb.Worksheets.ActiveWorksheet = FindWorksheetByIndex(workbook, index);
            }
        }

        void IExcel.Delete(string workbook, string sheet)
        {
            // The named sheet is removed from its workbook.
            workbooks[workbook].Worksheets.Remove(FindWorksheet(workbook, sheet));
        }

        void IExcel.Move(string workbook, string sheet, string mode, int index, string name, string option, string position)
        {
            Worksheet worksheet = FindWorksheet(workbook, sheet);
            if (mode.Equals("整个工作簿"))
            {
                switch (position)
                {
                    case "到开始":
                        worksheet.MoveToBeginning();
                        break;
                    case "到末尾":
                        worksheet.MoveToEnd();
                        break;
                    // "左移" and "右移" move the sheet one place relative to its current 0-based
                    // Index.
                    case "左移":
                        worksheet.Move(worksheet.Index - 1);
                        break;
                    case "右移":
                        worksheet.Move(worksheet.Index + 1);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                if (mode.Equals("按照索引"))
                {
                    // The lookup runs only to reject an index outside 1 to the sheet count. The
                    // sheet then moves to 0-based position index - 1.
                    FindWorksheetByIndex(workbook, index);
                    worksheet.Move(index - 1);
                }
                else
                {
                    // The lookup runs only to confirm that the target sheet exists. The moved
                    // sheet is then placed before it for "之前", or after it otherwise.
                    FindWorksheet(workbook, name);
                    if (option.Equals("之前"))
                    {
                        worksheet.MoveBefore(name);
                    }
                    else
                    {
                        worksheet.MoveAfter(name);
                    }
                }
            }
        }
    }
}
