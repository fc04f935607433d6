// Stand-in for DevExpress.Spreadsheet.Workbook, WorksheetCollection and DocumentSettings: a workbook
// held by ClosedXML, which reads and writes the .xlsx file. ClosedXML cannot encrypt, so the file
// (open) password and the write password are kept in the file's custom properties; a file carrying
// an open password is refused by LoadDocument, as an encrypted file is when no password is given.
// ExportToPdf writes a plain PDF listing each sheet's used cells, one text line per row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using DevExpress.XtraPrinting;

namespace DevExpress.Spreadsheet
{
    public enum DocumentUnit
    {
        Document,
        Inch,
        Millimeter,
        Centimeter,
        Point
    }

    public enum EncryptionType
    {
        Strong,
        Compatible
    }

    public class Workbook : IDisposable
    {
        private const string OpenPasswordProperty = "StandIn.OpenPassword";
        private const string WritePasswordProperty = "StandIn.WritePassword";
        internal XLWorkbook Xl;

        /// <summary>A new workbook has one sheet, "Sheet1".</summary>
        public Workbook()
        {
            Xl = new XLWorkbook();
            Xl.AddWorksheet("Sheet1");
        }

        public WorksheetCollection Worksheets => new WorksheetCollection(this);

        public DocumentSettings DocumentSettings { get; } = new DocumentSettings();

        /// <summary>The unit sizes (row heights, picture sizes) are given in; Document is 1/300 inch.</summary>
        public DocumentUnit Unit { get; set; } = DocumentUnit.Document;

        /// <summary>The file last loaded or saved.</summary>
        public string Path { get; private set; }

        public bool IsProtected => Xl.IsProtected;

        internal double ToPoints(double value) => Unit == DocumentUnit.Point ? value
            : Unit == DocumentUnit.Inch ? value * 72 : Unit == DocumentUnit.Millimeter ? value * 72 / 25.4
            : Unit == DocumentUnit.Centimeter ? value * 72 / 2.54 : value * 72 / 300;

        public void LoadDocument(string fileName)
        {
            var xl = new XLWorkbook(fileName);
            if (xl.CustomProperties.Any(p => p.Name == OpenPasswordProperty))
            {
                xl.Dispose();
                throw new InvalidOperationException("The document is encrypted and no password was given.");
            }
            Xl.Dispose();
            Xl = xl;
            Path = System.IO.Path.GetFullPath(fileName);
        }

        public void SaveDocument(string fileName)
        {
            SetProperty(OpenPasswordProperty, DocumentSettings.Encryption.Password);
            SetProperty(WritePasswordProperty, DocumentSettings.WriteProtection.Password);
            Xl.SaveAs(fileName);
            Path = System.IO.Path.GetFullPath(fileName);
        }

        private void SetProperty(string name, string value)
        {
            if (Xl.CustomProperties.Any(p => p.Name == name)) Xl.CustomProperties.Delete(name);
            if (!string.IsNullOrEmpty(value)) Xl.CustomProperties.Add(name, value);
        }

        public void Calculate() => Xl.RecalculateAllFormulas();

        /// <summary>Locks the structure; ClosedXML has no window lock.</summary>
        public void Protect(string password, bool lockStructure, bool lockWindows) => Xl.Protect(password);

        /// <summary>A wrong password throws.</summary>
        public void Unprotect(string password) => Xl.Unprotect(password);

        public void ExportToPdf(string fileName, PdfExportOptions options) => ExportToPdf(fileName, options, Xl.Worksheets.Select(w => w.Name).ToArray());

        /// <summary>
        /// options is never read here; in DevExpress it shapes the PDF written, such as its PDF/A
        /// compatibility and document properties.
        /// </summary>
        public void ExportToPdf(string fileName, PdfExportOptions options, string[] sheets)
        {
            var pages = new List<string>();
            foreach (string name in sheets)
            {
                var sheet = Xl.Worksheet(name);
                var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL (" + Escape(name) + ") Tj T*");
                var used = sheet.RangeUsed();
                if (used != null)
                {
                    foreach (var row in used.Rows())
                        text.Append(" (" + Escape(string.Join("  ", row.Cells().Select(c => c.GetFormattedString()))) + ") Tj T*");
                }
                pages.Add(text.Append(" ET").ToString());
            }

            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            foreach (string content in pages)
            {
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(fileName, Encoding.ASCII.GetBytes(pdf.ToString()));
        }

        /// <summary>Helvetica shows ASCII only; other characters print as '?'.</summary>
        private static string Escape(string s) => new string(s.Select(ch => ch < 32 || ch > 126 ? '?' : ch).ToArray())
            .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

        public void Dispose() => Xl.Dispose();
    }

    public class DocumentSettings
    {
        public EncryptionSettings Encryption { get; } = new EncryptionSettings();

        public WriteProtectionOptions WriteProtection { get; } = new WriteProtectionOptions();
    }

    public class EncryptionSettings
    {
        public EncryptionType Type { get; set; }

        public string Password { get; set; }
    }

    public class WriteProtectionOptions
    {
        internal string Password { get; private set; }

        public void SetPassword(string password) => Password = password;
    }

    /// <summary>The sheets of a workbook; indexes are 0-based.</summary>
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook book;

        internal WorksheetCollection(Workbook book)
        {
            this.book = book;
        }

        public int Count => book.Xl.Worksheets.Count;

        public Worksheet this[string name] => new Worksheet(book, book.Xl.Worksheet(name));

        public Worksheet this[int index] => new Worksheet(book, book.Xl.Worksheet(index + 1));

        public bool Contains(string name) => book.Xl.Worksheets.Contains(name);

        /// <summary>The sheet whose tab is active, else the first.</summary>
        public Worksheet ActiveWorksheet
        {
            get => new Worksheet(book, book.Xl.Worksheets.FirstOrDefault(w => w.TabActive) ?? book.Xl.Worksheet(1));
            set => value.Xl.SetTabActive();
        }

        public Worksheet Add(string name) => new Worksheet(book, book.Xl.AddWorksheet(name));

        public void Insert(int index, string name) => book.Xl.AddWorksheet(name, index + 1);

        public void Remove(Worksheet sheet) => sheet.Xl.Delete();

        /// <summary>In tab order.</summary>
        public IEnumerator<Worksheet> GetEnumerator() => book.Xl.Worksheets.OrderBy(w => w.Position).Select(w => new Worksheet(book, w)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
