/*
 * Drives the "Excel" plugin one action at a time through a single AppDomainProvider. The class
 * fixture creates that provider once and every test shares it, so a workbook opened by one Run
 * call is still there for the next. Each action takes an anonymous object serialized to JSON, and
 * tests either read the reply or save, close and reopen the workbook (Reopen) or inspect it with
 * ClosedXML, so the checks see what reached the file. Most checks exist in pairs: visible "false"
 * and visible "true" take different option strings and return differently typed values for the
 * same data. The last test starts a separate RunPlugin.exe process under mono for each action.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ClosedXML.Excel;
using System.Diagnostics;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider;
using CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The Excel package run as the core server runs it in its "appdomain" mode (RunPlugin appdomain):
    /// 025's AppDomainProvider with the PluginLoader on out/packages in its own AppDomain, kept for
    /// the whole class so the workbooks stay open between actions. (The plugin process serves one
    /// parent pipe per test process, which PluginChainTests uses; its run is the RunPlugin test below.)
    /// </summary>
    public sealed class ExcelPluginHost
    {
        /// <summary>
        /// Climbs five directory levels from the test binary's folder to the repository root.
        /// Packages, derived from it, is the package folder handed to the loader on every Run.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string Packages = Path.Combine(Root, "out/packages");
        private readonly AppDomainProvider provider;

        public ExcelPluginHost()
        {
            // One ListLogger is shared by the provider and its CommandConsumer, so both write to
            // the same log; no test here reads it.
            var logger = new ListLogger();
            provider = new AppDomainProvider(logger, new CommandConsumer(logger));
        }

        /// <summary>Runs an action of the Excel package; args' properties are the action's parameters.</summary>
        public string Run(string action, object args) =>
            Convert.ToString(provider.PluginLoaderRun(Packages, "Excel", action, JsonConvert.SerializeObject(args)).GetAwaiter().GetResult());
    }

    /// <summary>
    /// The "Excel" plugin through the plugin chain: visible "false" works on the file in process
    /// (NonVisualExcel over the DevExpress stand-in), "true" drives the Excel stand-in (VisualExcel).
    /// Each job is checked by opening the saved file again.
    /// </summary>
    public class ExcelTests : IClassFixture<ExcelPluginHost>
    {
        private readonly ExcelPluginHost plugin;
        /// <summary>
        /// xUnit builds a new ExcelTests for each test, so each test gets its own GUID-named folder
        /// and two tests never create the same book.xlsx.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "excel-tests", Guid.NewGuid().ToString("N"));

        public ExcelTests(ExcelPluginHost plugin)
        {
            this.plugin = plugin;
        }

        /// <summary>
        /// Returns the loader's raw reply string. On success that is the action's result (a path, a
        /// cell value or JSON text); on failure it is a JSON object with Code and Message, which
        /// Error reads.
        /// </summary>
        private string Run(string action, object args) => plugin.Run(action, args);

        /// <summary>The action's own error, as the loader answers it (Code 1).</summary>
        private string Error(string action, object args)
        {
            // Parses the reply as JSON and requires Code 1 before returning Message. A successful
            // reply such as a plain path is not a JSON object, so calling Error on an action that
            // succeeds fails the test here.
            var answer = JObject.Parse(Run(action, args));
            Assert.Equal(1, answer["Code"].Value<int>());
            return answer["Message"].Value<string>();
        }

        private static string Yes(string visible) => visible == "false" ? "true" : "是";

        /// <summary>
        /// Gives "false" for visible "false" and "否" otherwise, because the two modes accept
        /// different words for no; Close passes it for both save and close.
        /// </summary>
        private static string No(string visible) => visible == "false" ? "false" : "否";

        /// <summary>
        /// The reply is the workbook key that later actions take as workbook. The tests also use it
        /// as the file path, with File.Exists and XLWorkbook.
        /// </summary>
        private string NewBook(string visible) =>
            Run("New", new { path = dir, name = "book.xlsx", software = "Microsoft Excel", visible, maximize = "false" });

        /// <summary>
        /// Only password1 is ever supplied; password2 is always empty.
        /// </summary>
        private string Open(string file, string visible, string password1 = "") =>
            Run("Open", new { file, software = "Microsoft Excel", visible, maximize = "false", password1, password2 = "" });

        private void Close(string book, string visible) => Run("Close", new { workbook = book, save = No(visible), close = No(visible) });

        /// <summary>
        /// Saves first because Close is called with save set to no. Close then drops the workbook
        /// from the plugin, and Open reads it back from disk. The caller must use the returned key
        /// in place of the old one.
        /// </summary>
        private string Reopen(string book, string visible)
        {
            Run("Save", new { workbook = book, close = "false" });
            Close(book, visible);
            return Open(book, visible);
        }

        /// <summary>
        /// Replies with a JSON array of rows. In visible "false" mode numbers come back as doubles
        /// (1.0) and empty cells as "". In visible "true" mode values come back as strings and
        /// empty cells as null.
        /// </summary>
        private string ReadRange(string book, string range) => Run("ReadRangeV2", new { workbook = book, sheet = "Sheet1", range });

        /// <summary>
        /// GetName with a whole-workbook option replies with a JSON array of sheet names. It is
        /// flattened to string[] so Assert.Equal compares the order. Each mode uses its own option
        /// text.
        /// </summary>
        private string[] SheetNames(string book, string all) => JArray.Parse(Run("GetName", new { workbook = book, range = all })).Select(t => (string)t).ToArray();

        /// <summary>The designer's password text: DES with the key's MD5 (first 8 characters), in hex.</summary>
        private static string DesignerPassword(string password)
        {
            // Key derivation: the MD5 of a fixed UTF-8 text, formatted by BitConverter.ToString as
            // uppercase hex with the dashes removed. Its first 8 characters are taken as ASCII
            // bytes, which matches the 8-byte DES key size. The same bytes are used as the IV
            // below.
            byte[] key;
            using (var md5 = MD5.Create()) key = Encoding.ASCII.GetBytes(BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes("XiaoHu"))).Replace("-", "").Substring(0, 8));
            using (var des = DES.Create())
            {
                byte[] plain = Encoding.UTF8.GetBytes(password);
                // DES.Create defaults to CBC with PKCS7 padding, so a six-character ASCII password
                // pads to one 8-byte block. That block becomes 16 hex characters once the dashes
                // are removed.
                return BitConverter.ToString(des.CreateEncryptor(key, key).TransformFinalBlock(plain, 0, plain.Length)).Replace("-", "");
            }
        }

        private static void AssertFormats(string book)
        {
            // Reads the saved file with ClosedXML rather than the plugin. It checks what
            // HideSizesColours asked for: row 2 and column B hidden, row 3 left visible as a
            // control, column C width 25, row 3 height 30, and C3 with a red fill and a blue font.
            // The expected colours carry an FF alpha prefix because the plugin was given six-digit
            // "#RRGGBB" values.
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
        public void NonVisual_WorkbookLifecycle_NewSaveSaveAsCloseOpen()
        {
            // A second New with the same name must fail. SaveAs with close "false" keeps the
            // original open, so the later B1 write lands only in the original. The copy therefore
            // reads back as "kept" and "".
            string book = NewBook("false");
            Assert.True(File.Exists(book));
            Assert.Contains("已经存在", Error("New", new { path = dir, name = "book.xlsx", software = "", visible = "false", maximize = "false" }));
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", content = "kept" });
            Run("SaveAs", new { workbook = book, path = dir, name = "copy.xlsx", close = "false", cover = "true" });
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "B", content = "later" });
            book = Reopen(book, "false");
            Assert.Equal("later", Run("ReadCell", new { workbook = book, sheet = "Sheet1", column = "B", row = "1" }));
            Close(book, "false");

            string copy = Open(Path.Combine(dir, "copy.xlsx"), "false");
            Assert.Equal("[[\"kept\",\"\"]]", ReadRange(copy, "A1:B1"));
            Run("Close", new { workbook = copy, save = "false", close = "true" });
        }

        [Fact]
        public void NonVisual_Open_ProtectedWorkbookNeedsItsPassword()
        {
            string book = NewBook("false");
            // The designer-encoded password is set as password2 but supplied to Open as password1.
            // A wrong one must yield the action's error, and the right one must give a workbook
            // that accepts writes.
            Run("Encrypt", new { workbook = book, password1 = "", password2 = DesignerPassword("s3cret") });
            Run("Save", new { workbook = book, close = "false" });
            Close(book, "false");

            Error("Open", new { file = book, software = "", visible = "false", maximize = "false", password1 = DesignerPassword("wrong"), password2 = "" });
            book = Open(book, "false", DesignerPassword("s3cret"));
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", content = "open" });
            Assert.Equal("open", Run("ReadCell", new { workbook = book, sheet = "Sheet1", column = "A", row = "1" }));
            Close(book, "false");
        }

        [Fact]
        public void NonVisual_Sheets_InsertRenameCopyMoveDeleteActivateList()
        {
            string book = NewBook("false");
            Run("Insert", new { workbook = book, name = "Data", position = "之后" });
            Run("Insert", new { workbook = book, name = "First", position = "之前" });
            Run("Rename", new { workbook = book, sheet = "Data", newSheet = "Facts" });
            Run("WriteCell", new { workbook = book, sheet = "Facts", row = 2, column = "B", content = "x" });
            Run("Copy", new { workbook = book, sheet = "Facts", newSheet = "Facts2" });
            // Two Moves and a Delete reorder the sheets. The reopened file must list Facts2,
            // Facts, Sheet1, and Facts2 must still carry the B2 value copied from Facts.
            Run("Move", new { workbook = book, sheet = "Facts2", mode = "整个工作簿", index = 0, name = "", option = "", position = "到开始" });
            Run("Move", new { workbook = book, sheet = "Sheet1", mode = "按照索引", index = 4, name = "", option = "", position = "" });
            Run("Delete", new { workbook = book, sheet = "First" });
            Run("Active", new { workbook = book, mode = "标签", sheet = "Facts", index = 0 });
            // After Active selects Facts by name, GetName with the current-sheet option must name
            // it.
            Assert.Equal("Facts", Run("GetName", new { workbook = book, range = "当前" }));

            book = Reopen(book, "false");
            Assert.Equal(new[] { "Facts2", "Facts", "Sheet1" }, SheetNames(book, "整个工作簿"));
            Assert.Equal("x", Run("ReadCell", new { workbook = book, sheet = "Facts2", column = "B", row = "2" }));
            // Inserting a sheet whose name already exists must fail with a message that names the
            // sheet.
            Assert.Contains("Facts", Error("Insert", new { workbook = book, name = "Facts", position = "之前" }));
            Close(book, "false");
        }

        [Fact]
        public void NonVisual_Cells_WriteReadCountsAndFirstEmpty()
        {
            string book = NewBook("false");
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", content = "name" });
            Run("WriteRow", new { workbook = book, sheet = "Sheet1", column = "B", row = 1, contents = "[\"x\",\"y\"]" });
            Run("WriteColumn", new { workbook = book, sheet = "Sheet1", column = "A", row = 2, contents = "[\"a\",\"b\"]" });
            // In this mode WriteRange splits contents on the NewColumn and NewRow tokens. Starting
            // at B2, "1NewColumn2NewRow3NewColumn4" puts 1, 2 on row 2 and 3, 4 on row 3, filling
            // A1:C3 together with the earlier writes.
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 2, column = "B", contents = "1NewColumn2NewRow3NewColumn4" });
            book = Reopen(book, "false");

            Assert.Equal("[[\"name\",\"x\",\"y\"],[\"a\",1.0,2.0],[\"b\",3.0,4.0]]", ReadRange(book, "A1:C3"));
            Assert.Equal("[\"name\",\"x\",\"y\"]", Run("ReadRow", new { workbook = book, sheet = "Sheet1", rowIndex = 1 }));
            Assert.Equal("[\"name\",\"a\",\"b\"]", Run("ReadColumn", new { workbook = book, sheet = "Sheet1", columnName = "A" }));
            Assert.Equal("3", Run("ReadRowCount", new { workbook = book, sheet = "Sheet1", range = "使用区域", column = "A" }));
            Assert.Equal("3", Run("ReadColumnCount", new { workbook = book, sheet = "Sheet1", range = "使用区域", row = 1 }));
            // The data fills A1:C3. Seen from A1, the first empty column is D and the first empty
            // row is 4. GetEditRange reports the same A1:C3 block as JSON.
            Assert.Equal("D", Run("GetEmptyCell", new { workbook = book, sheet = "Sheet1", range = "区域", column = "A", row = 1 }));
            Assert.Equal("4", Run("GetEmptyCell", new { workbook = book, sheet = "Sheet1", range = "列", column = "A", row = 1 }));
            Assert.Equal("{\"startRowNum\":1,\"startColumn\":\"A\",\"endRowNum\":3,\"endColumn\":\"C\"}", Run("GetEditRange", new { workbook = book, sheet = "Sheet1" }));
            Close(book, "false");
        }

        [Fact]
        public void NonVisual_RowsColumns_InsertDeleteClearDuplicates()
        {
            string book = NewBook("false");
            // Trace: the rows start as (1,2), (3,4), (1,2), (5,6). DeleteDuplicates removes the
            // repeated row and replies "1". InsertRow then adds h1,h2 on top, and InsertColumn
            // adds n,1,2,3 in front of column A. DeleteRow 3 drops the 2|3,4 row and DeleteColumn
            // C drops the h2/2/6 column. Clearing A3 leaves [n,h1], [1,1], ["",5].
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", contents = "1NewColumn2NewRow3NewColumn4NewRow1NewColumn2NewRow5NewColumn6" });
            Assert.Equal("1", Run("DeleteDuplicates", new { workbook = book, sheet = "Sheet1", columns = "[1,2]", header = "false" }));
            Run("InsertRow", new { workbook = book, sheet = "Sheet1", index = 1, count = 1, contents = "h1,h2", direction = 0 });
            Run("InsertColumn", new { workbook = book, sheet = "Sheet1", index = 1, count = 1, contents = "n,1,2,3", direction = 0 });
            Run("DeleteRow", new { workbook = book, sheet = "Sheet1", mode = "single", row = 3, startRow = 0, lastRow = 0, rows = "" });
            Run("DeleteColumn", new { workbook = book, sheet = "Sheet1", mode = "single", column = "C", startColumn = "", lastColumn = "", columns = "" });
            Run("ClearRangeV2", new { workbook = book, sheet = "Sheet1", range = "A3:A3", mode = "true" });
            book = Reopen(book, "false");

            Assert.Equal("[[\"n\",\"h1\"],[1.0,1.0],[\"\",5.0]]", ReadRange(book, "A1:B3"));
            Close(book, "false");
        }

        [Fact]
        public void NonVisual_SearchReplaceAndFilter()
        {
            string book = NewBook("false");
            // The data is id,qty / a1,5 / b1,1 / a2,9. Replacing "a" with "c" over the used range
            // touches only A2 and A4. A whole-word search for "1" in row 3 matches B3 but not
            // "b1". The filter on B > 4 with a header keeps rows 2 and 4.
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", contents = "idNewColumnqtyNewRowa1NewColumn5NewRowb1NewColumn1NewRowa2NewColumn9" });
            Assert.Equal("[\"A2\",\"A4\"]", Search(book, "替换", "使用区域", "", "a", "c", false, 0));
            Assert.Equal("[[\"B\",3]]", Search(book, "查找", "行", "3", "1", "", true, 1));
            Assert.Equal("[\"A3\"]", Search(book, "查找", "所有行数据", "A", "b1", "", true, 0));
            var filtered = JObject.Parse(Run("Filter", new { workbook = book, sheet = "Sheet1", column = "B", condition = "且", criteria = "[{\"Operator\":\"大于\",\"Value\":\"4\"}]", on_header = "是" }));
            Assert.Equal(new[] { 2, 4 }, filtered["lineNum"].Select(t => (int)t));
            book = Reopen(book, "false");

            // Reading c1 after Reopen shows that the replacement was written to the file, not only
            // reported.
            Assert.Equal("c1", Run("ReadCell", new { workbook = book, sheet = "Sheet1", column = "A", row = "2" }));
            Close(book, "false");
        }

        /// <summary>
        /// The match range is always "全部". outType 0 gives a list of cell addresses, and outType 1
        /// gives [column, row] pairs.
        /// </summary>
        private string Search(string book, string mode, string option, string range, string input, string replace, bool wholeWord, int outType) =>
            Run("Search", new { workbook = book, sheet = "Sheet1", mode, option, range, input, replace, wholeWord, matchRange = "全部", outType });

        [Fact]
        public void NonVisual_HideSizesColours_ReachTheFile()
        {
            HideSizesColours("false", "隐藏", "[2]", "[\"B\"]");
        }

        /// <summary>
        /// The parameter format depends on the mode. In visible "false" mode the hidden rows and
        /// columns are JSON arrays ("[2]", ["B"]); in visible "true" mode they are plain text ("2",
        /// "B"), and the hide mode word differs too. Width and height take JSON arrays in both
        /// modes. The workbook is saved and closed before AssertFormats opens the file.
        /// </summary>
        private void HideSizesColours(string visible, string hide, string rows, string columns)
        {
            string book = NewBook(visible);
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 3, column = "C", content = "x" });
            Run("Hide", new { workbook = book, sheet = "Sheet1", mode = hide, range = "行", rows, columns = "" });
            Run("Hide", new { workbook = book, sheet = "Sheet1", mode = hide, range = "列", rows = "", columns });
            Run("SetWidth", new { workbook = book, sheet = "Sheet1", columns = "[\"C\"]", width = 25 });
            Run("SetHeight", new { workbook = book, sheet = "Sheet1", rows = "[3]", height = 30 });
            Run("SetCellBackground", new { workbook = book, sheet = "Sheet1", column = "C", row = 3, color = "#FF0000" });
            Run("SetRangeFontV2", new { workbook = book, sheet = "Sheet1", range = "C3:C3", color = "#0000FF" });
            Run("Save", new { workbook = book, close = "false" });
            Close(book, visible);

            AssertFormats(book);
        }

        [Fact]
        public void NonVisual_CopyPasteRange()
        {
            string book = NewBook("false");
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", contents = "1NewColumn2NewRow3NewColumn4" });
            Assert.Equal("[[1.0,2.0],[3.0,4.0]]", CopyRange(book));
            Run("PastRange", new { workbook = book, sheet = "Sheet1", column = "D", row = "5" });
            // The first paste uses the copied range. A second paste without a new copy must fail
            // with the action's own error.
            Assert.Contains("复制", Error("PastRange", new { workbook = book, sheet = "Sheet1", column = "D", row = "9" }));
            book = Reopen(book, "false");

            Assert.Equal("[[1.0,2.0],[3.0,4.0]]", ReadRange(book, "D5:E6"));
            Close(book, "false");
        }

        /// <summary>
        /// The source block A1:B2 comes only from the fields ending in 2. The other region fields
        /// are blank or zero, and mode defaults to the visible "false" text, while visible "true"
        /// passes "RowColumn".
        /// </summary>
        private string CopyRange(string book, string mode = "区域") => Run("CopyRange", new
        {
            workbook = book, sheet = "Sheet1", mode, column = "", row = 0, startRow = 0, lastRow = 0, startColumn = "", lastColumn = "",
            startColumn2 = "A", startRow2 = 1, lastColumn2 = "B", lastRow2 = 2
        });

        [Fact]
        public void NonVisual_MissingSheetOrWorkbook_AnswersWithItsOwnError()
        {
            MissingSheetOrWorkbook("false");
        }

        private void MissingSheetOrWorkbook(string visible)
        {
            string book = NewBook(visible);
            // A sheet that does not exist, and index 5 in a one-sheet workbook, must each fail.
            // After Close, a read must fail with a message containing the workbook's path, which
            // shows Close removed it from the plugin.
            Assert.Contains("Nope", Error("ReadRow", new { workbook = book, sheet = "Nope", rowIndex = 1 }));
            Error("Active", new { workbook = book, mode = "索引", sheet = "", index = 5 });
            Close(book, visible);
            Assert.Contains(book, Error("ReadRow", new { workbook = book, sheet = "Sheet1", rowIndex = 1 }));
        }

        [Fact]
        public void Visual_WorkbookLifecycle_NewSaveSaveAsCloseOpenWithPassword()
        {
            string book = NewBook("true");
            Assert.True(File.Exists(book));
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", content = "kept" });
            Run("SaveAs", new { workbook = book, path = dir, name = "copy.xlsx", close = "否", cover = "是" });
            string copy = Path.Combine(dir, "copy.xlsx");
            // GetPath with the copy's path as key replies with that path, so SaveAs registered the
            // copy as an open workbook of its own.
            Assert.Equal(copy, Run("GetPath", new { workbook = copy }));
            Run("Encrypt", new { workbook = copy, password1 = "s3cret", password2 = "" });
            Run("Save", new { workbook = copy, close = "false" });
            Close(copy, "true");

            // Encrypt here takes the plain password as password1. Opening with an empty password
            // and with a wrong one must both fail, and only the right one opens the file.
            Error("Open", new { file = copy, software = "Microsoft Excel", visible = "true", maximize = "false", password1 = "", password2 = "" });
            Error("Open", new { file = copy, software = "Microsoft Excel", visible = "true", maximize = "false", password1 = "wrong", password2 = "" });
            copy = Open(copy, "true", "s3cret");
            Assert.Equal("kept", Run("ReadCell", new { workbook = copy, sheet = "Sheet1", column = "A", row = "1" }));
            Close(copy, "true");
        }

        [Fact]
        public void Visual_Sheets_InsertRenameCopyMoveDeleteActivateList()
        {
            string book = NewBook("true");
            Run("Insert", new { workbook = book, name = "Data", position = "当前表后" });
            Run("Insert", new { workbook = book, name = "First", position = "当前表前" });
            Run("Rename", new { workbook = book, sheet = "Data", newSheet = "Facts" });
            Run("WriteCell", new { workbook = book, sheet = "Facts", row = 2, column = "B", content = "x" });
            Run("Copy", new { workbook = book, sheet = "Facts", newSheet = "Facts2" });
            Run("Move", new { workbook = book, sheet = "Facts2", mode = "Position", index = 0, name = "", option = "", position = "First" });
            Run("Move", new { workbook = book, sheet = "Sheet1", mode = "Relative", index = 4, name = "", option = "", position = "" });
            Run("Delete", new { workbook = book, sheet = "First" });
            // The Next and Previous moves follow the Delete. The reopened order must be Facts,
            // Sheet1, Facts2, and a duplicate Insert must fail with this exact message.
            Run("Move", new { workbook = book, sheet = "Facts2", mode = "Position", index = 0, name = "", option = "", position = "Next" });
            Run("Move", new { workbook = book, sheet = "Sheet1", mode = "Position", index = 0, name = "", option = "", position = "Previous" });
            Run("Active", new { workbook = book, mode = "工作表名", sheet = "Facts", index = 0 });
            Assert.Equal("Facts", Run("GetName", new { workbook = book, range = "当前" }));

            book = Reopen(book, "true");
            Assert.Equal(new[] { "Facts", "Sheet1", "Facts2" }, SheetNames(book, "所有"));
            Assert.Equal("x", Run("ReadCell", new { workbook = book, sheet = "Facts2", column = "B", row = "2" }));
            Assert.Equal("新表名不可与现表名相同", Error("Insert", new { workbook = book, name = "Facts", position = "当前表前" }));
            Close(book, "true");
        }

        [Fact]
        public void Visual_Cells_WriteReadCountsAndFirstEmpty()
        {
            string book = NewBook("true");
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", content = "name" });
            Run("WriteRow", new { workbook = book, sheet = "Sheet1", column = "B", row = 1, contents = "<item>x</item><item>y</item>" });
            Run("WriteColumn", new { workbook = book, sheet = "Sheet1", column = "A", row = 2, contents = "<item>a</item><item>b</item>" });
            // This mode writes rows and columns from <item> markup and ranges from comma-separated
            // text. "1,2" at B2 fills only row 2, so B3:C3 read back as null and the written
            // numbers come back as strings.
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 2, column = "B", contents = "1,2" });
            book = Reopen(book, "true");

            Assert.Equal("[[\"name\",\"x\",\"y\"],[\"a\",\"1\",\"2\"],[\"b\",null,null]]", ReadRange(book, "A1:C3"));
            Assert.Equal("[\"name\",\"x\",\"y\"]", Run("ReadRow", new { workbook = book, sheet = "Sheet1", rowIndex = 1 }));
            Assert.Equal("[\"name\",\"a\",\"b\"]", Run("ReadColumn", new { workbook = book, sheet = "Sheet1", columnName = "A" }));
            Assert.Equal("3", Run("ReadRowCount", new { workbook = book, sheet = "Sheet1", range = "使用区域", column = "A" }));
            Assert.Equal("3", Run("ReadColumnCount", new { workbook = book, sheet = "Sheet1", range = "条件区域", row = 2 }));
            // In this mode GetEmptyCell with the column option replies with a cell address (B3
            // below B1:B2), not with a row number as in visible "false" mode.
            Assert.Equal("B3", Run("GetEmptyCell", new { workbook = book, sheet = "Sheet1", range = "列", column = "B", row = 1 }));
            Assert.Equal("D", Run("GetEmptyCell", new { workbook = book, sheet = "Sheet1", range = "条件区域", column = "A", row = 1 }));
            Close(book, "true");
        }

        [Fact]
        public void Visual_WriteRange_SemicolonsSeparateRows()
        {
            string book = NewBook("true");
            // ";" starts a new row, so "1,2;3,4" at B2 fills B2:C3. The read happens without
            // Reopen, against the open workbook.
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 2, column = "B", contents = "1,2;3,4" });
            Assert.Equal("[[\"1\",\"2\"],[\"3\",\"4\"]]", ReadRange(book, "B2:C3"));
            Close(book, "true");
        }

        [Fact]
        public void Visual_Reads_KeepQuotesAndBackslashes()
        {
            // The text holds a double quote and a backslash, both of which need escaping in the
            // JSON replies.
            const string text = "5\" C:\\x";
            string book = NewBook("true");
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", content = text });
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 2, column = "B", content = "b" });
            // A one-cell range replies with a bare JSON string, so the whole reply parses as a
            // single token.
            Assert.Equal(text, (string)JToken.Parse(ReadRange(book, "A1:A1")));
            // B2 is written so that column B and row 2 are in use. ReadRow 1 and ReadColumn A
            // therefore each reply with the text followed by null.
            Assert.Equal(new[] { text, null }, JArray.Parse(Run("ReadRow", new { workbook = book, sheet = "Sheet1", rowIndex = 1 })).Values<string>());
            Assert.Equal(new[] { text, null }, JArray.Parse(Run("ReadColumn", new { workbook = book, sheet = "Sheet1", columnName = "A" })).Values<string>());
            Close(book, "true");
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void Loop_RowsReachTheLastUsedColumn_ColumnsTheLastUsedRow(string visible)
        {
            string book = NewBook(visible);
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 2, column = "C", content = "x" });
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 3, column = "D", content = "y" });
            // regionType 1 replies with an object keyed by row number, so row "3" must hold "y".
            var rows = JObject.Parse(Run("Loop", new { workbook = book, sheet = "Sheet1", startRow = 2, endRow = 3, startColumn = "C", endColumn = "D", regionType = 1 }));
            Assert.Contains("y", rows["3"].Values<string>());
            // regionType 2 is keyed by column letter. With start and end rows 0, column D runs
            // from row 1 to the last used row, 3, so index 2 is D3's "y".
            var columns = JObject.Parse(Run("Loop", new { workbook = book, sheet = "Sheet1", startRow = 0, endRow = 0, startColumn = "C", endColumn = "D", regionType = 2 }));
            Assert.Equal("y", (string)columns["D"][2]);
            Close(book, visible);
        }

        [Fact]
        public void Visual_RowsColumns_InsertDeleteClearDuplicates()
        {
            string book = NewBook("true");
            // Trace: the rows are (1,2), (3,4), (1,2); removing the repeat leaves two rows. After
            // the inserts, deleting row 3 and column C, the block is n,h1 / 1,1. "gone" is written
            // into A3 first so that the clear has something to remove, and A3:B3 then read as
            // null.
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", contents = "1,2" });
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 2, column = "A", contents = "3,4" });
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 3, column = "A", contents = "1,2" });
            Assert.Equal("1", Run("DeleteDuplicates", new { workbook = book, sheet = "Sheet1", columns = "[1,2]", header = "No header" }));
            Run("InsertRow", new { workbook = book, sheet = "Sheet1", index = 1, count = 1, contents = "h1,h2", direction = 0 });
            Run("InsertColumn", new { workbook = book, sheet = "Sheet1", index = 1, count = 1, contents = "n,1,2", direction = 0 });
            Run("DeleteRow", new { workbook = book, sheet = "Sheet1", mode = "All", row = 3, startRow = 0, lastRow = 0, rows = "" });
            Run("DeleteColumn", new { workbook = book, sheet = "Sheet1", mode = "单列", column = "C", startColumn = "", lastColumn = "", columns = "" });
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 3, column = "A", content = "gone" });
            Run("ClearRangeV2", new { workbook = book, sheet = "Sheet1", range = "A3:A3", mode = "Con tất cả" });
            book = Reopen(book, "true");

            Assert.Equal("[[\"n\",\"h1\"],[\"1\",\"1\"],[null,null]]", ReadRange(book, "A1:B3"));
            Close(book, "true");
        }

        [Fact]
        public void Visual_AutoFillLeftAndUp_ReachesTheDistanceOnly()
        {
            string book = NewBook("true");
            Run("WriteCell", new { workbook = book, sheet = "Sheet1", row = 7, column = "C", content = "x" });
            string source = "{\"RowOrCol\":0,\"RowIndex\":\"C\",\"RowNum\":7}";
            // Each fill runs from C7 with distance 1. The asserts require B7 and C6 to receive "x"
            // while A7 and C5 stay empty, so the fill stops after one cell.
            Run("AutoFill", new { workbook = book, sheet = "Sheet1", sourceRange = source, destination = "{\"RowOrCol\":0,\"Distance\":\"1\",\"FormDir\":\"R\"}" });
            Run("AutoFill", new { workbook = book, sheet = "Sheet1", sourceRange = source, destination = "{\"RowOrCol\":0,\"Distance\":\"1\",\"FormDir\":\"U\"}" });

            Assert.Equal("[[null,\"x\",\"x\"]]", ReadRange(book, "A7:C7"));
            Assert.Equal("[[null],[\"x\"],[\"x\"]]", ReadRange(book, "C5:C7"));
            Close(book, "true");
        }

        [Fact]
        public void Visual_SearchReplaceAndFilter()
        {
            string book = NewBook("true");
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", contents = "id,qty" });
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 2, column = "A", contents = "a1,5" });
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 3, column = "A", contents = "b1,1" });
            Assert.Equal("[\"A2\"]", Search(book, "替换", "使用区域", "", "a", "c", false, 0));
            Assert.Equal("[[\"B\",3]]", Search(book, "查找", "所有列", "3", "1", "", true, 1));
            Assert.Equal("[\"A3\"]", Search(book, "查找", "所有行", "A", "b1", "", true, 0));
            var filtered = JObject.Parse(Run("Filter", new { workbook = book, sheet = "Sheet1", column = "B", condition = "且", criteria = "[{\"Operator\":\"大于\",\"Value\":\"4\"}]", on_header = "有标题" }));
            // Only row 2 passes B > 4. arrayRet carries "c1", so the filter sees the value written
            // by the preceding replace.
            Assert.Equal(new[] { 2 }, filtered["lineNum"].Select(t => (int)t));
            Assert.Equal("[[\"c1\",\"5\"]]", filtered["arrayRet"].ToString(Formatting.None));
            book = Reopen(book, "true");

            Assert.Equal("c1", Run("ReadCell", new { workbook = book, sheet = "Sheet1", column = "A", row = "2" }));
            Close(book, "true");
        }

        [Fact]
        public void Visual_HideSizesColours_ReachTheFile()
        {
            // The same steps and file checks as the visible "false" test, with the plain-text row
            // and column format and this mode's hide word.
            HideSizesColours("true", "Hidden", "2", "B");
        }

        [Fact]
        public void Visual_CopyPasteRange()
        {
            string book = NewBook("true");
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 1, column = "A", contents = "1,2" });
            Run("WriteRange", new { workbook = book, sheet = "Sheet1", row = 2, column = "A", contents = "3,4" });
            // CopyRange replies with the copied values as strings in this mode, and the paste at
            // D5 must reach the file after Reopen.
            Assert.Equal("[[\"1\",\"2\"],[\"3\",\"4\"]]", CopyRange(book, "RowColumn"));
            Run("PastRange", new { workbook = book, sheet = "Sheet1", column = "D", row = "5" });
            book = Reopen(book, "true");

            Assert.Equal("[[\"1\",\"2\"],[\"3\",\"4\"]]", ReadRange(book, "D5:E6"));
            Close(book, "true");
        }

        [Fact]
        public void Visual_MissingSheetOrWorkbook_AnswersWithItsOwnError()
        {
            MissingSheetOrWorkbook("true");
        }

        [Fact]
        public void RunPlugin_ThroughThePluginProcess_MakesAWorkbook_AndAnswersAnUnknownOneWithTheCodesError()
        {
            // Each call starts a fresh process. The reply only has to appear among the output
            // lines, since log lines are printed around it.
            string[] New(string visible) => RunPlugin("New", new { path = dir, name = visible + ".xlsx", software = "Microsoft Excel", visible, maximize = "false" });
            Assert.Contains(Path.Combine(dir, "false.xlsx"), New("false"));
            Assert.Contains(Path.Combine(dir, "true.xlsx"), New("true"));
            // ClosedXML opens the file made in visible "true" mode, which shows it is a real
            // workbook whose first sheet is Sheet1.
            using (var file = new XLWorkbook(Path.Combine(dir, "true.xlsx"))) Assert.Equal("Sheet1", file.Worksheet(1).Name);

            // That process never opened false.xlsx, so ReadRow has no workbook to use. The answer
            // is the last output line starting with {"Code": Code 1 with a message naming the
            // file.
            var answer = JObject.Parse(RunPlugin("ReadRow", new { workbook = Path.Combine(dir, "false.xlsx"), sheet = "Sheet1", rowIndex = 1 }).Last(l => l.StartsWith("{\"Code\"")));
            Assert.Equal(1, answer["Code"].Value<int>());
            Assert.Contains("false.xlsx", answer["Message"].Value<string>());
        }

        /// <summary>
        /// RunPlugin.exe process out/packages Excel action json: a fresh plugin process for the one
        /// action. Its output lines (the answer among the log lines the pipe listener prints).
        /// </summary>
        private static string[] RunPlugin(string action, object args)
        {
            string exe = Path.Combine(ExcelPluginHost.Root, "examples/RunPlugin/bin/Debug/net48/RunPlugin.exe");
            // Escapes every quote with a backslash so the JSON survives as one double-quoted
            // argument on the mono command line; for example {"a":1} becomes {\"a\":1}.
            string json = JsonConvert.SerializeObject(args).Replace("\"", "\\\"");
            // Arguments in order: the "process" mode, the package folder, the plugin name, the
            // action and the JSON. The temp folder is used as the working directory.
            var info = new ProcessStartInfo("mono", $"\"{exe}\" process \"{ExcelPluginHost.Packages}\" Excel {action} \"{json}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetTempPath()
            };
            using (var process = Process.Start(info))
            {
                // The output is read to its end before waiting. Otherwise a child that fills the
                // stdout pipe would block and WaitForExit would run into its 60-second limit.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                // Splits on '\n' and trims each line, which also removes a trailing '\r', so
                // callers can match whole lines and line starts.
                return output.Split('\n').Select(l => l.Trim()).ToArray();
            }
        }
    }
}
