// Stand-in for DevExpress.Spreadsheet.CellRange, Cell, CellValue, Formatting and their enums: a
// reference (one or more areas, e.g. "B2:D5" or "2:2,4:4") on a ClosedXML worksheet. A bad
// reference throws when the range is made. Indexes are 0-based, as in DevExpress.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DeleteMode
    {
        ShiftCellsUp,
        ShiftCellsLeft,
        EntireRow,
        EntireColumn
    }

    public enum PasteSpecial
    {
        All = 127
    }

    public class CellRange : IEnumerable<Cell>
    {
        internal readonly Worksheet Sheet;
        private readonly string reference;

        internal CellRange(Worksheet sheet, string reference)
        {
            Sheet = sheet;
            this.reference = reference;
            _ = Areas;
        }

        /// <summary>Each area with its corners in order ("F5:A1" is A1:F5, as in Excel).</summary>
        internal List<IXLRange> Areas => reference.Split(',').Select(part => Sheet.Xl.Range(part).RangeAddress).Select(a => Sheet.Xl.Range(
            Math.Min(a.FirstAddress.RowNumber, a.LastAddress.RowNumber), Math.Min(a.FirstAddress.ColumnNumber, a.LastAddress.ColumnNumber),
            Math.Max(a.FirstAddress.RowNumber, a.LastAddress.RowNumber), Math.Max(a.FirstAddress.ColumnNumber, a.LastAddress.ColumnNumber))).ToList();

        private IXLRangeAddress First => Areas[0].RangeAddress;

        public int RowCount => First.RowSpan;

        public int ColumnCount => First.ColumnSpan;

        public int TopRowIndex => First.FirstAddress.RowNumber - 1;

        public int BottomRowIndex => First.LastAddress.RowNumber - 1;

        public int LeftColumnIndex => First.FirstAddress.ColumnNumber - 1;

        public int RightColumnIndex => First.LastAddress.ColumnNumber - 1;

        /// <summary>The cell at (row, column) counted from the range's first cell.</summary>
        public Cell this[int rowOffset, int columnOffset] => new Cell(Sheet, TopRowIndex + rowOffset + 1, LeftColumnIndex + columnOffset + 1);

        /// <summary>The value of the range's first cell.</summary>
        public CellValue Value => new CellValue(Sheet.Xl.Cell(TopRowIndex + 1, LeftColumnIndex + 1).Value);

        /// <summary>As if typed: "=..." is a formula, numbers and TRUE/FALSE are typed, "" empties.</summary>
        public void SetValueFromText(string text)
        {
            foreach (Cell cell in this)
            {
                var xl = cell.Xl;
                if (text.StartsWith("=")) xl.FormulaA1 = text.Substring(1);
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) xl.Value = number;
                else if (bool.TryParse(text, out bool flag)) xl.Value = flag;
                else xl.Value = text == "" ? Blank.Value : (XLCellValue)text;
            }
        }

        /// <summary>Whole rows and columns are removed; other cells shift up.</summary>
        public void Delete()
        {
            var a = First;
            Delete(a.FirstAddress.ColumnNumber == 1 && a.LastAddress.ColumnNumber == XLHelper.MaxColumnNumber ? DeleteMode.EntireRow
                : a.FirstAddress.RowNumber == 1 && a.LastAddress.RowNumber == XLHelper.MaxRowNumber ? DeleteMode.EntireColumn : DeleteMode.ShiftCellsUp);
        }

        /// <summary>Areas are deleted from the last to the first, so earlier ones keep their place.</summary>
        public void Delete(DeleteMode mode)
        {
            var boxes = Areas.Select(x => x.RangeAddress).Select(x => new[] { x.FirstAddress.RowNumber, x.FirstAddress.ColumnNumber, x.LastAddress.RowNumber, x.LastAddress.ColumnNumber })
                .OrderByDescending(b => b[0]).ThenByDescending(b => b[1]).ToList();
            foreach (int[] b in boxes)
            {
                switch (mode)
                {
                    case DeleteMode.EntireRow:
                        Sheet.Xl.Rows(b[0], b[2]).Delete();
                        break;
                    case DeleteMode.EntireColumn:
                        Sheet.Xl.Columns(b[1], b[3]).Delete();
                        break;
                    case DeleteMode.ShiftCellsLeft:
                        Sheet.Xl.Range(b[0], b[1], b[2], b[3]).Delete(XLShiftDeletedCells.ShiftCellsLeft);
                        break;
                    default:
                        Sheet.Xl.Range(b[0], b[1], b[2], b[3]).Delete(XLShiftDeletedCells.ShiftCellsUp);
                        break;
                }
            }
        }

        public void ClearContents() => Areas.ForEach(a => a.Clear(XLClearOptions.Contents));

        public void ClearFormats() => Areas.ForEach(a => a.Clear(XLClearOptions.NormalFormats));

        /// <summary>
        /// The colors start empty here rather than holding the range's current formatting, as they
        /// do in DevExpress.
        /// </summary>
        public Formatting BeginUpdateFormatting() => new Formatting();

        public void EndUpdateFormatting(Formatting formatting)
        {
            foreach (var a in Areas)
            {
                if (formatting.Fill.Changed) a.Style.Fill.BackgroundColor = XLColor.FromColor(formatting.Fill.BackgroundColor);
                if (formatting.Font.Changed) a.Style.Font.FontColor = XLColor.FromColor(formatting.Font.Color);
            }
        }

        /// <summary>Values and formats of the source, with this range's first cell as the top-left.</summary>
        public void CopyFrom(CellRange source, PasteSpecial pasteSpecial) => source.Areas[0].CopyTo(Sheet.Xl.Cell(TopRowIndex + 1, LeftColumnIndex + 1));

        public float ColumnWidthInCharacters
        {
            set => Areas.ForEach(a => Sheet.Xl.Columns(a.RangeAddress.FirstAddress.ColumnNumber, a.RangeAddress.LastAddress.ColumnNumber).Width = value);
        }

        public float RowHeight
        {
            set => Areas.ForEach(a => Sheet.Xl.Rows(a.RangeAddress.FirstAddress.RowNumber, a.RangeAddress.LastAddress.RowNumber).Height = Sheet.Workbook.ToPoints(value));
        }

        /// <summary>Every cell, row by row, area by area.</summary>
        public IEnumerator<Cell> GetEnumerator()
        {
            foreach (var a in Areas.Select(x => x.RangeAddress).ToList())
                for (int r = a.FirstAddress.RowNumber; r <= a.LastAddress.RowNumber; r++)
                    for (int c = a.FirstAddress.ColumnNumber; c <= a.LastAddress.ColumnNumber; c++)
                        yield return new Cell(Sheet, r, c);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Cell : CellRange
    {
        internal Cell(Worksheet sheet, int row, int column) : base(sheet, XLHelper.GetColumnLetterFromNumber(column) + row)
        {
            RowIndex = row - 1;
            ColumnIndex = column - 1;
        }

        internal IXLCell Xl => Sheet.Xl.Cell(RowIndex + 1, ColumnIndex + 1);

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }

    public class CellValue
    {
        private readonly XLCellValue value;

        internal CellValue(XLCellValue value)
        {
            this.value = value;
        }

        public bool IsEmpty => value.IsBlank;

        public bool IsText => value.IsText;

        public bool IsNumeric => value.IsNumber;

        public bool IsBoolean => value.IsBoolean;

        public bool IsDateTime => value.IsDateTime;

        public string TextValue => value.IsText ? value.GetText() : null;

        public double NumericValue => value.IsNumber ? value.GetNumber() : 0;

        public bool BooleanValue => value.IsBoolean && value.GetBoolean();

        public DateTime DateTimeValue => value.IsDateTime ? value.GetDateTime() : DateTime.MinValue;

        /// <summary>The value as text; "" when empty.</summary>
        public override string ToString() => value.IsBlank ? "" : value.ToString(CultureInfo.InvariantCulture);
    }

    public class Formatting
    {
        internal Formatting()
        {
        }

        public Fill Fill { get; } = new Fill();

        public SpreadsheetFont Font { get; } = new SpreadsheetFont();
    }

    public class Fill
    {
        private Color color;

        internal bool Changed { get; private set; }

        public Color BackgroundColor
        {
            get => color;
            set { color = value; Changed = true; }
        }
    }

    public class SpreadsheetFont
    {
        private Color color;

        internal bool Changed { get; private set; }

        public Color Color
        {
            get => color;
            set { color = value; Changed = true; }
        }
    }
}
