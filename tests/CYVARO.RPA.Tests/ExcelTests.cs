using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ClosedXML.Excel;
using CYVARO.RPA.Plugin.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The "Excel" plugin through ExcelPlugin as the loader creates it: visible "false" works on the
    /// file in process (NonVisualExcel over the DevExpress stand-in), "true" drives the Excel
    /// stand-in (VisualExcel). Each job is checked by opening the saved file again.
    /// </summary>
    public class ExcelTests
    {
        private readonly ExcelPlugin excel = new ExcelPlugin();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "excel-tests", Guid.NewGuid().ToString("N"));

        private string NewBook(string visible, string name = "book.xlsx") => excel.New(dir, name, "Microsoft Excel", visible, "false");

        private string Reopen(string book, string visible)
        {
            excel.Save(book, "false");
            excel.Close(book, visible == "false" ? "false" : "否", visible == "false" ? "false" : "否");
            return excel.Open(book, "Microsoft Excel", visible, "false", "", "");
        }

        /// <summary>The designer's password text: DES with the key's MD5 (first 8 characters), in hex.</summary>
        private static string DesignerPassword(string password)
        {
            byte[] key;
            using (var md5 = MD5.Create()) key = Encoding.ASCII.GetBytes(BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes("XiaoHu"))).Replace("-", "").Substring(0, 8));
            using (var des = DES.Create())
            {
                byte[] plain = Encoding.UTF8.GetBytes(password);
                byte[] cipher = des.CreateEncryptor(key, key).TransformFinalBlock(plain, 0, plain.Length);
                return BitConverter.ToString(cipher).Replace("-", "");
            }
        }

        [Fact]
        public void NonVisual_WorkbookLifecycle_NewSaveSaveAsCloseOpen()
        {
            string book = NewBook("false");
            Assert.True(File.Exists(book));
            Assert.Throws<WinAutoOperationException>(() => NewBook("false"));
            excel.WriteCell(book, "Sheet1", 1, "A", "kept");
            excel.SaveAs(book, dir, "copy.xlsx", "false", "true");
            excel.WriteCell(book, "Sheet1", 1, "B", "later");
            book = Reopen(book, "false");
            Assert.Equal("later", excel.ReadCell(book, "Sheet1", "B", "1"));
            excel.Close(book, "false", "false");

            string copy = excel.Open(Path.Combine(dir, "copy.xlsx"), "", "false", "false", "", "");
            Assert.Equal("kept", excel.ReadCell(copy, "Sheet1", "A", "1"));
            Assert.Equal("", excel.ReadCell(copy, "Sheet1", "B", "1"));
            excel.Close(copy, "false", "true");
        }

        [Fact]
        public void NonVisual_Open_ProtectedWorkbookNeedsItsPassword()
        {
            string book = NewBook("false");
            excel.Encrypt(book, "", DesignerPassword("s3cret"));
            excel.Save(book, "false");
            excel.Close(book, "false", "false");

            Assert.ThrowsAny<Exception>(() => excel.Open(book, "", "false", "false", DesignerPassword("wrong"), ""));
            book = excel.Open(book, "", "false", "false", DesignerPassword("s3cret"), "");
            excel.WriteCell(book, "Sheet1", 1, "A", "open");
            Assert.Equal("open", excel.ReadCell(book, "Sheet1", "A", "1"));
            excel.Close(book, "false", "false");
        }

        [Fact]
        public void NonVisual_Sheets_InsertRenameCopyMoveDeleteActivateList()
        {
            string book = NewBook("false");
            excel.Insert(book, "Data", "之后");
            excel.Insert(book, "First", "之前");
            excel.Rename(book, "Data", "Facts");
            excel.WriteCell(book, "Facts", 2, "B", "x");
            excel.Copy(book, "Facts", "Facts2");
            excel.Move(book, "Facts2", "整个工作簿", 0, null, null, "到开始");
            excel.Move(book, "Sheet1", "按照索引", 4, null, null, null);
            excel.Delete(book, "First");
            excel.Active(book, "标签", "Facts", 0);
            Assert.Equal("Facts", excel.GetName(book, "当前"));

            book = Reopen(book, "false");
            Assert.Equal(new[] { "Facts2", "Facts", "Sheet1" }, JArray.Parse(excel.GetName(book, "整个工作簿")).Select(t => (string)t));
            Assert.Equal("x", excel.ReadCell(book, "Facts2", "B", "2"));
            Assert.Throws<WinAutoOperationException>(() => excel.Insert(book, "Facts", "之前"));
            excel.Close(book, "false", "false");
        }

        [Fact]
        public void NonVisual_Cells_WriteReadCountsAndFirstEmpty()
        {
            string book = NewBook("false");
            excel.WriteCell(book, "Sheet1", 1, "A", "name");
            excel.WriteRow(book, "Sheet1", "B", 1, "[\"x\",\"y\"]");
            excel.WriteColumn(book, "Sheet1", "A", 2, "[\"a\",\"b\"]");
            excel.WriteRange(book, "Sheet1", 2, "B", "1NewColumn2NewRow3NewColumn4");
            book = Reopen(book, "false");

            Assert.Equal("[[\"name\",\"x\",\"y\"],[\"a\",1.0,2.0],[\"b\",3.0,4.0]]", excel.ReadRangeV2(book, "Sheet1", "A1:C3"));
            Assert.Equal("[\"name\",\"x\",\"y\"]", excel.ReadRow(book, "Sheet1", 1));
            Assert.Equal("[\"name\",\"a\",\"b\"]", excel.ReadColumn(book, "Sheet1", "A"));
            Assert.Equal("3", excel.ReadRowCount(book, "Sheet1", "使用区域", "A"));
            Assert.Equal("3", excel.ReadColumnCount(book, "Sheet1", "使用区域", 1));
            Assert.Equal("D", excel.GetEmptyCell(book, "Sheet1", "区域", "A", 1));
            Assert.Equal("4", excel.GetEmptyCell(book, "Sheet1", "列", "A", 1));
            Assert.Equal("{\"startRowNum\":1,\"startColumn\":\"A\",\"endRowNum\":3,\"endColumn\":\"C\"}", excel.GetEditRange(book, "Sheet1"));
            excel.Close(book, "false", "false");
        }

        [Fact]
        public void NonVisual_RowsColumns_InsertDeleteClearDuplicates()
        {
            string book = NewBook("false");
            excel.WriteRange(book, "Sheet1", 1, "A", "1NewColumn2NewRow3NewColumn4NewRow1NewColumn2NewRow5NewColumn6");
            Assert.Equal("1", excel.DeleteDuplicates(book, "Sheet1", "[1,2]", "false"));
            excel.InsertRow(book, "Sheet1", 1, 1, "h1,h2", 0);
            excel.InsertColumn(book, "Sheet1", 1, 1, "n,1,2,3", 0);
            excel.DeleteRow(book, "Sheet1", "single", 3, 0, 0, null);
            excel.DeleteColumn(book, "Sheet1", "single", "C", null, null, null);
            excel.ClearRangeV2(book, "Sheet1", "A3:A3", "true");
            book = Reopen(book, "false");

            Assert.Equal("[[\"n\",\"h1\"],[1.0,1.0],[\"\",5.0]]", excel.ReadRangeV2(book, "Sheet1", "A1:B3"));
            excel.Close(book, "false", "false");
        }

        [Fact]
        public void NonVisual_SearchReplaceAndFilter()
        {
            string book = NewBook("false");
            excel.WriteRange(book, "Sheet1", 1, "A", "idNewColumnqtyNewRowa1NewColumn5NewRowb1NewColumn1NewRowa2NewColumn9");
            Assert.Equal("[\"A2\",\"A4\"]", excel.Search(book, "Sheet1", "替换", "使用区域", null, "a", "c", false, "全部", 0));
            Assert.Equal("[[\"B\",3]]", excel.Search(book, "Sheet1", "查找", "行", "3", "1", null, true, "全部", 1));
            Assert.Equal("[\"A3\"]", excel.Search(book, "Sheet1", "查找", "所有行数据", "A", "b1", null, true, "全部", 0));
            JObject filtered = JObject.Parse(excel.Filter(book, "Sheet1", "B", "且", "[{\"Operator\":\"大于\",\"Value\":\"4\"}]", "是"));
            Assert.Equal(new[] { 2, 4 }, filtered["lineNum"].Select(t => (int)t));
            book = Reopen(book, "false");

            Assert.Equal("c1", excel.ReadCell(book, "Sheet1", "A", "2"));
            excel.Close(book, "false", "false");
        }

        [Fact]
        public void NonVisual_HideSizesColours_ReachTheFile()
        {
            string book = NewBook("false");
            excel.WriteCell(book, "Sheet1", 3, "C", "x");
            excel.Hide(book, "Sheet1", "隐藏", "行", "[2]", null);
            excel.Hide(book, "Sheet1", "隐藏", "列", null, "[\"B\"]");
            excel.SetWidth(book, "Sheet1", "[\"C\"]", 25);
            excel.SetHeight(book, "Sheet1", "[3]", 30);
            excel.SetCellBackground(book, "Sheet1", "C", 3, "#FF0000");
            excel.SetRangeFontV2(book, "Sheet1", "C3:C3", "#0000FF");
            excel.Save(book, "false");
            excel.Close(book, "false", "false");

            AssertFormats(book);
        }

        private static void AssertFormats(string book)
        {
            using (var file = new XLWorkbook(book))
            {
                var sheet = file.Worksheet("Sheet1");
                Assert.True(sheet.Row(2).IsHidden);
                Assert.False(sheet.Row(3).IsHidden);
                Assert.True(sheet.Column(2).IsHidden);
                Assert.Equal(25, sheet.Column(3).Width);
                Assert.Equal(30, sheet.Row(3).Height);
                Assert.Equal(XLColor.FromHtml("#FFFF0000"), sheet.Cell("C3").Style.Fill.BackgroundColor);
                Assert.Equal(XLColor.FromHtml("#FF0000FF"), sheet.Cell("C3").Style.Font.FontColor);
            }
        }

        [Fact]
        public void NonVisual_CopyPasteRange()
        {
            string book = NewBook("false");
            excel.WriteRange(book, "Sheet1", 1, "A", "1NewColumn2NewRow3NewColumn4");
            Assert.Equal("[[1.0,2.0],[3.0,4.0]]", excel.CopyRange(book, "Sheet1", "区域", null, 0, 0, 0, null, null, "A", 1, "B", 2));
            excel.PastRange(book, "Sheet1", "D", "5");
            Assert.Throws<WinAutoOperationException>(() => excel.PastRange(book, "Sheet1", "D", "9"));
            book = Reopen(book, "false");

            Assert.Equal("[[1.0,2.0],[3.0,4.0]]", excel.ReadRangeV2(book, "Sheet1", "D5:E6"));
            excel.Close(book, "false", "false");
        }

        [Fact]
        public void NonVisual_MissingSheetOrWorkbook_AnswersWithItsOwnError()
        {
            string book = NewBook("false");
            var e = Assert.Throws<WinAutoOperationException>(() => excel.ReadRow(book, "Nope", 1));
            Assert.Contains("Nope", e.Message);
            Assert.Throws<WinAutoOperationException>(() => excel.Active(book, "索引", null, 5));
            excel.Close(book, "false", "false");
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => excel.ReadRow(book, "Sheet1", 1));
        }

        [Fact]
        public void Visual_WorkbookLifecycle_NewSaveSaveAsCloseOpenWithPassword()
        {
            string book = NewBook("true");
            Assert.True(File.Exists(book));
            excel.WriteCell(book, "Sheet1", 1, "A", "kept");
            excel.SaveAs(book, dir, "copy.xlsx", "否", "是");
            string copy = Path.Combine(dir, "copy.xlsx");
            Assert.Equal(copy, excel.GetPath(copy));
            excel.Encrypt(copy, "s3cret", "");
            excel.Save(copy, "false");
            excel.Close(copy, "否", "否");

            Assert.ThrowsAny<Exception>(() => excel.Open(copy, "Microsoft Excel", "true", "false", "", ""));
            Assert.ThrowsAny<Exception>(() => excel.Open(copy, "Microsoft Excel", "true", "false", "wrong", ""));
            copy = excel.Open(copy, "Microsoft Excel", "true", "false", "s3cret", "");
            Assert.Equal("kept", excel.ReadCell(copy, "Sheet1", "A", "1"));
            excel.Close(copy, "否", "否");
        }

        [Fact]
        public void Visual_Sheets_InsertRenameCopyMoveDeleteActivateList()
        {
            string book = NewBook("true");
            excel.Insert(book, "Data", "当前表后");
            excel.Insert(book, "First", "当前表前");
            excel.Rename(book, "Data", "Facts");
            excel.WriteCell(book, "Facts", 2, "B", "x");
            excel.Copy(book, "Facts", "Facts2");
            excel.Move(book, "Facts2", "Position", 0, null, null, "First");
            excel.Move(book, "Sheet1", "Relative", 4, null, null, null);
            excel.Delete(book, "First");
            excel.Active(book, "工作表名", "Facts", 0);
            Assert.Equal("Facts", excel.GetName(book, "当前"));

            book = Reopen(book, "true");
            Assert.Equal(new[] { "Facts2", "Facts", "Sheet1" }, JArray.Parse(excel.GetName(book, "所有")).Select(t => (string)t));
            Assert.Equal("x", excel.ReadCell(book, "Facts2", "B", "2"));
            Assert.Throws<CYVARO.RPA.WinAutomation.CommonUtility.RPAException>(() => excel.Insert(book, "Facts", "当前表前"));
            excel.Close(book, "否", "否");
        }

        [Fact]
        public void Visual_Cells_WriteReadCountsAndFirstEmpty()
        {
            string book = NewBook("true");
            excel.WriteCell(book, "Sheet1", 1, "A", "name");
            excel.WriteRow(book, "Sheet1", "B", 1, "<item>x</item><item>y</item>");
            excel.WriteColumn(book, "Sheet1", "A", 2, "<item>a</item><item>b</item>");
            excel.WriteRange(book, "Sheet1", 2, "B", "1,2");
            book = Reopen(book, "true");

            Assert.Equal("[[\"name\",\"x\",\"y\"],[\"a\",\"1\",\"2\"],[\"b\",null,null]]", excel.ReadRangeV2(book, "Sheet1", "A1:C3"));
            Assert.Equal("[\"name\",\"x\",\"y\"]", excel.ReadRow(book, "Sheet1", 1));
            Assert.Equal("[\"name\",\"a\",\"b\"]", excel.ReadColumn(book, "Sheet1", "A"));
            Assert.Equal("3", excel.ReadRowCount(book, "Sheet1", "使用区域", "A"));
            Assert.Equal("3", excel.ReadColumnCount(book, "Sheet1", "条件区域", 2));
            Assert.Equal("B3", excel.GetEmptyCell(book, "Sheet1", "列", "B", 1));
            Assert.Equal("D", excel.GetEmptyCell(book, "Sheet1", "条件区域", "A", 1));
            excel.Close(book, "否", "否");
        }

        [Fact]
        public void Visual_RowsColumns_InsertDeleteClearDuplicates()
        {
            string book = NewBook("true");
            excel.WriteRange(book, "Sheet1", 1, "A", "1,2");
            excel.WriteRange(book, "Sheet1", 2, "A", "3,4");
            excel.WriteRange(book, "Sheet1", 3, "A", "1,2");
            Assert.Equal("1", excel.DeleteDuplicates(book, "Sheet1", "[1,2]", "有标题"));
            excel.InsertRow(book, "Sheet1", 1, 1, "h1,h2", 0);
            excel.InsertColumn(book, "Sheet1", 1, 1, "n,1,2", 0);
            excel.DeleteRow(book, "Sheet1", "All", 3, 0, 0, null);
            excel.DeleteColumn(book, "Sheet1", "单列", "C", null, null, null);
            excel.WriteCell(book, "Sheet1", 3, "A", "gone");
            excel.ClearRangeV2(book, "Sheet1", "A3:A3", "Con tất cả");
            book = Reopen(book, "true");

            Assert.Equal("[[\"n\",\"h1\"],[\"1\",\"1\"],[null,null]]", excel.ReadRangeV2(book, "Sheet1", "A1:B3"));
            excel.Close(book, "否", "否");
        }

        [Fact]
        public void Visual_SearchReplaceAndFilter()
        {
            string book = NewBook("true");
            excel.WriteRange(book, "Sheet1", 1, "A", "id,qty");
            excel.WriteRange(book, "Sheet1", 2, "A", "a1,5");
            excel.WriteRange(book, "Sheet1", 3, "A", "b1,1");
            Assert.Equal("[\"A2\"]", excel.Search(book, "Sheet1", "替换", "使用区域", null, "a", "c", false, "全部", 0));
            Assert.Equal("[[\"B\",3]]", excel.Search(book, "Sheet1", "查找", "所有列", "3", "1", null, true, "全部", 1));
            Assert.Equal("[\"A3\"]", excel.Search(book, "Sheet1", "查找", "所有行", "A", "b1", null, true, "全部", 0));
            JObject filtered = JObject.Parse(excel.Filter(book, "Sheet1", "B", "且", "[{\"Operator\":\"大于\",\"Value\":\"4\"}]", "有标题"));
            Assert.Equal(new[] { 2 }, filtered["lineNum"].Select(t => (int)t));
            Assert.Equal("[[\"c1\",\"5\"]]", filtered["arrayRet"].ToString(Newtonsoft.Json.Formatting.None));
            book = Reopen(book, "true");

            Assert.Equal("c1", excel.ReadCell(book, "Sheet1", "A", "2"));
            excel.Close(book, "否", "否");
        }

        [Fact]
        public void Visual_HideSizesColours_ReachTheFile()
        {
            string book = NewBook("true");
            excel.WriteCell(book, "Sheet1", 3, "C", "x");
            excel.Hide(book, "Sheet1", "Hidden", "行", "2", null);
            excel.Hide(book, "Sheet1", "Hidden", "列", null, "B");
            excel.SetWidth(book, "Sheet1", "[\"C\"]", 25);
            excel.SetHeight(book, "Sheet1", "[3]", 30);
            excel.SetCellBackground(book, "Sheet1", "C", 3, "#FF0000");
            excel.SetRangeFontV2(book, "Sheet1", "C3:C3", "#0000FF");
            excel.Save(book, "false");
            excel.Close(book, "否", "否");

            AssertFormats(book);
        }

        [Fact]
        public void Visual_CopyPasteRange()
        {
            string book = NewBook("true");
            excel.WriteRange(book, "Sheet1", 1, "A", "1,2");
            excel.WriteRange(book, "Sheet1", 2, "A", "3,4");
            Assert.Equal("[[\"1\",\"2\"],[\"3\",\"4\"]]", excel.CopyRange(book, "Sheet1", "RowColumn", null, 0, 0, 0, null, null, "A", 1, "B", 2));
            excel.PastRange(book, "Sheet1", "D", "5");
            book = Reopen(book, "true");

            Assert.Equal("[[\"1\",\"2\"],[\"3\",\"4\"]]", excel.ReadRangeV2(book, "Sheet1", "D5:E6"));
            excel.Close(book, "否", "否");
        }

        [Fact]
        public void Visual_MissingSheetOrWorkbook_AnswersWithItsOwnError()
        {
            string book = NewBook("true");
            var e = Assert.Throws<PluginInvalidOperationException>(() => excel.ReadRow(book, "Nope", 1));
            Assert.Contains("Nope", e.Message);
            Assert.Throws<PluginInvalidOperationException>(() => excel.Active(book, "索引", null, 5));
            excel.Close(book, "否", "否");
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => excel.ReadRow(book, "Sheet1", 1));
        }
    }
}
