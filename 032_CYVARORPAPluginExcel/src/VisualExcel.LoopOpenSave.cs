/*
 * Implements the workbook-level IExcel operations: reading sheet cells into JSON, creating,
 * opening, attaching to and saving workbooks, and showing a rule dialog. New, Open and Load each
 * register a workbook under its full path in two dictionaries, with wbDic holding the Workbook
 * object and workbookNameDic the software name. Save later looks the workbook up by that same key.
 * Loop gets the sheet through CheckWorksheetMembershipInWorkbook and walks a range row by row or
 * column by column. It copies each line into a zero-based array and serializes the map of line
 * keys to arrays with Json.NET.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        /// <summary>
        /// Returns, through dicContent, a JSON object keyed by row number (by column name for
        /// regionType 2) whose values list that line's cells in order. regionType 1 reads whole
        /// rows startRow..endRow, 2 reads whole columns startColumn..endColumn, 3 reads the
        /// rectangle bounded by both, and 4 reads every row of the used range. For example, case 1
        /// with rows 3 to 5 yields the keys "3", "4" and "5".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Loop(out string dicContent, string workbook, string sheet, int startRow, int endRow, string startColumn, string endColumn, int regionType)
        {
            var ExSheet = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            // Assigned before the switch; a JSON string replaces it only when one of the four
            // cases completes.
            dicContent = null;

            switch (regionType)
            {
                case 1:
                    // The last used column is the used range's first column plus its width minus
                    // one: a used range starting at column 2 and four columns wide ends at column
                    // 5, so each row covers columns 1 to 5.
                    Dictionary<string, object[]> dicRows = new Dictionary<string, object[]>();

                    // Rows run from column 1 to the used range's last column.
                    foreach (Range r in ExSheet.Range[ExSheet.Cells[startRow, 1], ExSheet.Cells[endRow, ExSheet.UsedRange.Column + ExSheet.UsedRange.Columns.Count - 1]].Rows)
                    {
                        // Range.Value is a scalar when the row holds a single cell and a 1-based
                        // two-dimensional array otherwise; the scalar is stored as a one-element
                        // array with null replaced by an empty string.
                        if (!(r.Value is Array))
                        {
                            dicRows.Add(r.Row.ToString(), new object[1] { r.Value ?? "" });
                        }
                        else
                        {
                            // A row's array has one row and GetLength(1) columns, both 1-based, so
                            // cell [1, i] goes to slot i - 1.
                            object[,] rangeValue = r.Value;
                            object[] rs = new object[rangeValue.GetLength(1)];
                            for (int i = 1; i <= rangeValue.GetLength(1); i++)
                            {
                                rs[i - 1] = rangeValue[1, i] ?? "";
                            }
                            // Row numbers are unique within one range, so Add never meets a
                            // duplicate key here.
                            dicRows.Add(r.Row.ToString(), rs);
                        }
                    }
                    dicContent = JsonConvert.SerializeObject(dicRows);
                    break;
                case 2:
                    // The last used row is derived like the last column in case 1: a used range
                    // starting at row 3 with 10 rows ends at row 12.
                    Dictionary<string, object[]> dicColumns = new Dictionary<string, object[]>();

                    // Columns run from row 1 to the used range's last row.
                    foreach (Range c in ExSheet.Range[ExSheet.Cells[1, startColumn], ExSheet.Cells[ExSheet.UsedRange.Row + ExSheet.UsedRange.Rows.Count - 1, endColumn]].Columns)
                    {
                        if (!(c.Value is Array))
                        {
                            // Keys are the column index passed through XlColumnIndexToName, so
                            // this JSON is keyed by column rather than by row.
                            dicColumns.Add(c.Column.XlColumnIndexToName(), new object[1] { c.Value ?? "" });
                        }
                        else
                        {
                            // A column's array has GetLength(0) rows and one column, so cell [j,
                            // 1] fills slot j - 1.
                            object[,] rangeValue = c.Value;
                            object[] cs = new object[rangeValue.GetLength(0)];
                            for (int j = 1; j <= rangeValue.GetLength(0); j++)
                            {
                                cs[j - 1] = rangeValue[j, 1] ?? "";
                            }
                            dicColumns.Add(c.Column.XlColumnIndexToName(), cs);
                        }
                    }
                    dicContent = JsonConvert.SerializeObject(dicColumns);
                    break;
                case 3:
                    Dictionary<string, object[]> dicRegion = new Dictionary<string, object[]>();

                    // Cells takes the column as a string here, so startColumn and endColumn are
                    // column letters while rows stay numeric; only the given rectangle is read.
                    foreach (Range r in ExSheet.Range[ExSheet.Cells[startRow, startColumn], ExSheet.Cells[endRow, endColumn]].Rows)
                    {
                        if (r.Value is Array)
                        {
                            object[,] regionValue = r.Value;
                            object[] regions = new object[regionValue.GetLength(1)];
                            for (int i = 1; i <= regionValue.GetLength(1); i++)
                            {
                                regions[i - 1] = regionValue[1, i] ?? "";
                            }
                            dicRegion.Add(r.Row.ToString(), regions);
                        }
                        else
                        {
                            // Unlike cases 1 and 2, a single-cell row keeps its raw value, so an
                            // empty cell is serialized as null rather than an empty string.
                            dicRegion.Add(r.Row.ToString(), new object[1] { r.Value });
                        }
                    }
                    dicContent = JsonConvert.SerializeObject(dicRegion);
                    break;
                case 4:
                    Dictionary<string, object[]> dicUsedAreaRows = new Dictionary<string, object[]>();

                    // Keys are absolute sheet row numbers, so a used range starting at row 4
                    // produces keys from "4" upward, and each array starts at the used range's
                    // first column, not at column 1.
                    foreach (Range r in ExSheet.UsedRange.Rows)
                    {
                        if (r.Value is Array)
                        {
                            object[,] rValue = r.Value;
                            object[] ss = new object[rValue.GetLength(1)];
                            for (int i = 1; i <= rValue.GetLength(1); i++)
                            {
                                ss[i - 1] = rValue[1, i] ?? "";
                            }
                            dicUsedAreaRows.Add(r.Row.ToString(), ss);
                        }
                        else
                        {
                            dicUsedAreaRows.Add(r.Row.ToString(), new object[1] { r.Value });
                        }
                    }
                    dicContent = JsonConvert.SerializeObject(dicUsedAreaRows);
                    break;
                default:
                    // Any regionType outside 1 to 4 ends here without producing output.
                    throw new CustomException("Incorrect Region Type");
            }
        }

        /// <summary>
        /// Shows the FrmRule dialog modally and returns its Rule once the dialog is closed. For the
        /// four known componentId values, the dialog's Type is set and the matching check method is
        /// added to _onCheck before the dialog opens. Any other id opens the dialog with Type left
        /// as FrmRule sets it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string IExcel.GetExcelRule(string componentId)
        {
            FrmRule frmRule = new FrmRule();
            switch (componentId)
            {
                case "formulaactivity":
                    frmRule.Type = "公式";
                    _onCheck += CheckFormula;
                    break;
                case "checkcolorautomation":
                    frmRule.Type = "颜色";
                    _onCheck += CheckColor;
                    break;
                case "checkregexautomation":
                    frmRule.Type = "正则";
                    _onCheck += CheckRegex;
                    break;
                case "checkconditionautomation":
                    frmRule.Type = "条件";
                    _onCheck += CheckCondition;
                    break;
                default:
                    break;
            }
            frmRule.ShowDialog();
            return frmRule.Rule;
        }

        /// <summary>
        /// Always throws a CustomException, so callers get no shape data from this implementation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.GetShapes(out string dicShapes, string workbook, string sheet, string filePath, string range)
        {
            throw new CustomException("暂不支持无界面模式下获取图形信息");
        }

        /// <summary>
        /// Creates a workbook at the full path built from path and name and registers it. A missing
        /// folder is created. In an existing folder, an existing file aborts with CustomException
        /// before any application is started. The application comes from GetXlApp(software), its
        /// window is made visible, and maximize equal to "true" maximizes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.New(out string workbook, string path, string name, string software, string visible,
            string maximize)
        {
            var result = ExcelUtil.GetFullPath(path, name);
            var info = Path.GetDirectoryName(result);
            if (!Directory.Exists(info))
            {
                Directory.CreateDirectory(info);
            }
            else
            {
                if (File.Exists(result))
                {
                    throw new CustomException(result + " file has already existed!");
                }
            }

            Microsoft.Office.Interop.Excel.Application excelApp = GetXlApp(software);
            excelApp.Visible = true;
            if (maximize.Equals("true"))
            {
                excelApp.WindowState = XlWindowState.xlMaximized;
            }
            Workbook wb = excelApp.Workbooks.Add(Type.Missing);
            // Saving at once fixes the workbook's path, so the key in wbDic matches wb.Path plus
            // wb.Name, which Save relies on.
            wb.SaveAs(result, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // wbDic and workbookNameDic share the full path as key and must be updated together.
            wbDic[result] = wb;
            workbookNameDic[result] = software;
            // Callers pass this full path back to Save and the other methods as the workbook key.
            workbook = result;
        }

        /// <summary>
        /// Opens an existing file, or reuses it when IsExistsWorkbook finds it already open, and
        /// registers it under its full path with the given software name. Without password1 the
        /// file opens editable. With password1, password2 is passed as the write password unless
        /// software is "WPS", in which case only password1 is used. Both passwords go through
        /// EncodePasswd before reaching Workbooks.Open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Open(out string workbook, string file, string software, string visible, string maximize,
            string password1, string password2)
        {
            file = ExcelUtil.GetFullPath(null, file);
            if (!File.Exists(file))
            {
                throw new CustomException(file + " doesn't exist!");
            }
            Workbook wb;
            if (!IsExistsWorkbook(file, out wb))
            {
                Microsoft.Office.Interop.Excel.Application excelApp = GetXlApp(software);
                if (String.IsNullOrEmpty(password1))
                {
                    wb = excelApp.Workbooks.Open(file, Editable: true);
                }
                else
                {
                    // Any failure in either Open call, whatever its cause, is reported as the same
                    // password failure, and the caught exception is not passed on.
                    try
                    {
                        //password2为可写权限密码
                        if (!String.IsNullOrEmpty(password2) && !software.Equals("WPS"))
                        {
                            wb = excelApp.Workbooks.Open(file, Type.Missing, Type.Missing, Type.Missing, password1.EncodePasswd(), password2.EncodePasswd(), Type.Missing, Type.Missing, Type.Missing, true, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        }
                        else
                        {
                            wb = excelApp.Workbooks.Open(file, Type.Missing, Type.Missing, Type.Missing, password1.EncodePasswd(), Type.Missing, Type.Missing, Type.Missing, Type.Missing, true, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception("Failed to open the workbook with the given password.");
                    }
                }
                // Visibility and window state are applied only when the workbook was opened here;
                // a workbook that was already open keeps its window as it is.
                excelApp.Visible = true;
                if (maximize.Equals("true"))
                {
                    excelApp.WindowState = XlWindowState.xlMaximized;
                }
                else
                {
                    excelApp.WindowState = XlWindowState.xlNormal;
                }
            }
            // Entries are overwritten, so opening the same file twice leaves one entry in each
            // dictionary.
            wbDic[file] = wb;
            workbookNameDic[file] = software;

            workbook = file;
        }

        /// <summary>
        /// Attaches to a workbook that is already open instead of opening a file; if
        /// IsExistsWorkbook cannot find it, CustomException is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Load(out string workbook, string file)
        {
            file = ExcelUtil.GetFullPath(null, file);
            Workbook wb;
            if (IsExistsWorkbook(file, out wb))
            {
                workbook = file;
                wbDic[file] = wb;
                // The software name comes from the host application's caption: a caption
                // containing "WPS" records "WPS", and anything else, including a null caption,
                // records "Microsoft Excel".
                var soft = wb.Application.Caption ?? "Microsoft Excel";
                workbookNameDic[file] = soft.Contains("WPS") ? "WPS" : "Microsoft Excel";
            }
            else
            {
                throw new CustomException(file + "doesn't exist!");
            }
        }

        /// <summary>
        /// Saves a workbook registered under the given key and optionally closes it; an
        /// unregistered key does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Save(string workbook, string close)
        {
            if (wbDic.ContainsKey(workbook))
            {
                var wb = wbDic[workbook];
                // When the workbook's current location equals the key, a plain Save is enough;
                // otherwise SaveAs writes it to the key path. The comparison is case-sensitive, so
                // a path that differs only in letter case goes through SaveAs.
                var file = Path.Combine(wb.Path, wb.Name);
                if (file.Equals(workbook))
                    wb.Save();
                else
                {
                    wb.SaveAs(workbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                // Only the exact string "true" closes the workbook, and closing goes through
                // Instance.Close with the same key.
                if (close.Equals("true"))
                {
                    Instance.Close(workbook);
                }
            }
        }
    }
}
