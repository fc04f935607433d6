/*
 * Implements the workbook- and worksheet-level Excel actions: saving under a new path, closing,
 * exporting to PDF, password protection, reading paths and sheet names, and inserting, renaming,
 * copying, activating and deleting sheets. Open workbooks are looked up by key in the shared wbDic
 * dictionary, which SaveAs and Close also re-key or prune, keeping ExcelPlugin.Instance in step.
 * Choices arrive as Chinese literal strings compared exactly, such as "是", "否" and "所有". Closing
 * can end a whole Excel process, found by matching its main window handle.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Linq;
using WinRPA;
using CYVARO.RPA.WinAutomation.CommonUtility;
using DevExpress.XtraPrinting;

namespace CYVARO.RPA.Plugin.Excel
{
    public partial class VisualExcel : IExcel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.SaveAs(string workbook, string path, string name, string close, string cover)
        {
            // Builds the full target path from folder and name; an existing file is deleted when
            // cover is "是", otherwise the name is moved to one that does not exist yet.
            string fileName = StringUtil.EnsurePath(path, name);
            if (System.IO.File.Exists(fileName))
            {
                if (cover.Equals("是"))
                {
                    System.IO.File.Delete(fileName);
                }
                else
                {
                    fileName = StringUtil.GetNextNoneExistFileNameEx(fileName);
                }
            }
            // Only the file name and xlNoChange are given; every other SaveAs argument is left at
            // Excel's default through Type.Missing.
            wbDic[workbook].SaveAs(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // The saved file is loaded again to get the key it is registered under. The old key is
            // then dropped, so the caller's workbook key is no longer valid after this call.
            Instance.Load(out string key, fileName);
            wbDic.Remove(workbook);
            wbDic[key].Save();
            if (close.Equals("是"))
            {
                // Closing goes through the file path with save and close set to "否". The workbook
                // alone is closed unless it is the last one in its application, in which case
                // Close ends the whole application.
                Instance.Close(fileName, "否", "否");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Close(string workbook, string save, string close)
        {
            // Kept in a local because the dictionary entry may be removed below while the COM
            // object is still needed.
            Workbook tmp = wbDic[workbook];
            if (save.Equals("是"))
            {
                wbDic[workbook].Save();
            }
            // The whole application ends either on request or when this is its only open workbook,
            // so no empty Excel instance is left running.
            if (close.Equals("是") || tmp.Application.Workbooks.Count == 1)
            {
                // The workbooks of this application end with it and are unregistered; those of
                // other Excel instances stay open and tracked.
                IntPtr hwnd = new IntPtr(tmp.Application.Hwnd);
                // ToList takes a snapshot of the keys, because removing entries from wbDic while
                // enumerating it directly would throw.
                foreach (var key in wbDic.Where(item => InApplication(item.Value, hwnd)).Select(item => item.Key).ToList())
                {
                    ExcelPlugin.Instance.Remove(key);
                    wbDic.Remove(key);
                }
                // Only the Excel (or COM surrogate) process whose main window is this
                // application's window is ended.
                foreach (var item in Process.GetProcessesByName("Excel").Concat(Process.GetProcessesByName("dllhost")))
                {
                    if (item.MainWindowHandle == hwnd)
                    {
                        item.Kill();
                    }
                }
            }
            else
            {
                ((_Workbook)tmp).Close();
                wbDic.Remove(workbook);
                ExcelPlugin.Instance.Remove(workbook);
            }
        }

        /// <summary>
        /// Whether the workbook belongs to the application whose window is hwnd; a workbook whose
        /// application is already gone counts as belonging, as it is gone too.
        /// </summary>
        private static bool InApplication(Workbook book, IntPtr hwnd)
        {
            try
            {
                return new IntPtr(book.Application.Hwnd) == hwnd;
            }
            catch (Exception)
            {
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Export(string workbook, string option, string path, string name, string cover)
        {
            // The extension check is case-sensitive, so "a.PDF" becomes "a.PDF.pdf".
            if (!name.EndsWith(".pdf"))
            {
                name += ".pdf";
            }
            string fileName = StringUtil.EnsurePath(path, name);
            if (System.IO.File.Exists(fileName))
            {
                if (cover.Equals("否"))
                {
                    fileName = StringUtil.GetNextNoneExistFileNameEx(fileName);
                }
                else
                {
                    System.IO.File.Delete(fileName);
                }
            }
            using (DevExpress.Spreadsheet.Workbook excel = new DevExpress.Spreadsheet.Workbook())
            {
                // Here workbook is read as a file path by the DevExpress engine, not as a wbDic
                // key, so unsaved changes in the live Excel instance are not exported.
                excel.LoadDocument(workbook);
                PdfExportOptions pdfExportOptions = new PdfExportOptions();
                pdfExportOptions.ImageQuality = PdfJpegImageQuality.Medium;
                // "所有" exports every sheet; any other option exports only the sheet the loaded
                // document marks as active.
                if (option.Equals("所有"))
                {
                    excel.ExportToPdf(fileName, pdfExportOptions);
                }
                else
                {
                    excel.ExportToPdf(fileName, pdfExportOptions, new string[] { excel.Worksheets.ActiveWorksheet.Name });
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Encrypt(string workbook, string password1, string password2)
        {
            if (!string.IsNullOrEmpty(password1))
            {
                // The open password set on the workbook is the salted MD5 of password1, not the
                // typed text. An empty or null password leaves that setting unchanged.
                wbDic[workbook].Password = StringUtil.MD5(password1, "HASH_SALT_PLACEHOLDER");
            }
            if (!string.IsNullOrEmpty(password2))
            {
                wbDic[workbook].WritePassword = StringUtil.MD5(password2, "HASH_SALT_PLACEHOLDER");
                // The same salted hash of password2 serves both as the write password and as the
                // workbook's structure protection password.
                wbDic[workbook].Protect(StringUtil.MD5(password2, "HASH_SALT_PLACEHOLDER"));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.GetPath(out string strPath, string workbook)
        {
            // Returns folder plus file name. For a workbook that has never been saved, Path is
            // empty and only the name comes back.
            strPath = System.IO.Path.Combine(wbDic[workbook].Path, wbDic[workbook].Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Insert(string workbook, string name, string position)
        {
            Workbook excel = wbDic[workbook];
            // Fails before any sheet is added, so a clashing name leaves the workbook unchanged.
            if (IsWorksheetExists(workbook, name))
            {
                throw new RPAException("新表名不可与现表名相同");
            }
            if (position.Equals("当前表前"))
            {
                excel.Worksheets.Add(Before: excel.ActiveSheet);
            }
            else
            {
                excel.Worksheets.Add(After: excel.ActiveSheet);
            }
            // Excel makes a newly added sheet the active one, so renaming ActiveSheet names the
            // new sheet.
            excel.ActiveSheet.Name = name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.GetName(out string strName, string workbook, string range)
        {
            Workbook excel = wbDic[workbook];
            if (range.Contains("所有"))
            {
                // Excel sheet indexes are 1-based, so index i is stored at i - 1. For three sheets
                // A, B and C, the result is the JSON ["A","B","C"].
                string[] names = new string[excel.Worksheets.Count];
                for (int i = 1; i <= excel.Worksheets.Count; i++)
                {
                    names[i - 1] = excel.Worksheets[i].Name;
                }
                strName = JsonConvert.SerializeObject(names);
            }
            else
            {
                strName = excel.ActiveSheet.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Rename(string workbook, string sheet, string newSheet)
        {
            // The sheet lookup runs first, so an unknown sheet fails before the empty-name check.
            // A whitespace-only name is not rejected here, though it is in Copy.
            Worksheet tmp = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            if (string.IsNullOrEmpty(newSheet))
            {
                throw new RPAException("新表名不可为空");
            }
            tmp.Name = newSheet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Copy(string workbook, string sheet, string newSheet)
        {
            Worksheet tmp = CheckWorksheetMembershipInWorkbook(workbook, sheet);
            if (string.IsNullOrWhiteSpace(newSheet))
            {
                throw new RPAException("副本表名不可为空");
            }
            // Places the copy directly after the source sheet; Excel activates the copy, which is
            // why the next line renames ActiveSheet.
            tmp.Copy(Type.Missing, tmp);
            wbDic[workbook].ActiveSheet.Name = newSheet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Active(string workbook, string mode, string sheet, int index)
        {
            // "工作表名" selects the sheet by name; any other mode uses index through
            // WorksheetSelection, and sheet is ignored.
            if (mode.Equals("工作表名"))
            {
                CheckWorksheetMembershipInWorkbook(workbook, sheet).Activate();
            }
            else
            {
                WorksheetSelection(workbook, index).Activate();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IExcel.Delete(string workbook, string sheet)
        {
            // The name is checked against the workbook before deleting, so a missing sheet raises
            // instead of deleting nothing.
            CheckWorksheetMembershipInWorkbook(workbook, sheet).Delete();
        }
    }
}
