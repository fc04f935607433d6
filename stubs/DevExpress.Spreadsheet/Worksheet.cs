// Stand-in for DevExpress.Spreadsheet.Worksheet and its row, column and cell collections, over a
// ClosedXML worksheet. Row and column indexes are 0-based, as in DevExpress.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public class Worksheet
    {
        internal IXLWorksheet Xl;

        internal Worksheet(Workbook book, IXLWorksheet xl)
        {
            Workbook = book;
            Xl = xl;
        }

        public Workbook Workbook { get; }

        public string Name
        {
            get => Xl.Name;
            set => Xl.Name = value;
        }

        public int Index => Xl.Position - 1;

        public CellRange this[string reference] => new CellRange(this, reference);

        public Cell this[int rowIndex, int columnIndex] => new Cell(this, rowIndex + 1, columnIndex + 1);

        public RangeProvider Range => new RangeProvider(this);

        public CellCollection Cells => new CellCollection(this);

        public RowCollection Rows => new RowCollection(this);

        public ColumnCollection Columns => new ColumnCollection(this);

        public PictureCollection Pictures => new PictureCollection(this);

        /// <summary>The cells holding data or formatting; A1 on an empty sheet.</summary>
        public CellRange GetUsedRange()
        {
            var used = Xl.RangeUsed(XLCellsUsedOptions.AllContents | XLCellsUsedOptions.NormalFormats);
            return used == null ? this["A1"] : new CellRange(this, used.RangeAddress.ToString());
        }

        /// <summary>
        /// The selection can only be set here; in DevExpress it can also be read.
        /// </summary>
        public CellRange Selection
        {
            set
            {
                Xl.SelectedRanges.RemoveAll();
                foreach (var area in value.Areas) Xl.SelectedRanges.Add(area);
            }
        }

        public float DefaultColumnWidthInCharacters
        {
            set => Xl.ColumnWidth = value;
        }

        public float DefaultRowHeight
        {
            set => Xl.RowHeight = Workbook.ToPoints(value);
        }

        /// <summary>Takes the other sheet's content, keeping this sheet's name and place.</summary>
        public void CopyFrom(Worksheet source)
        {
            string name = Xl.Name;
            int position = Xl.Position;
            // Other Worksheet objects for this sheet keep the deleted ClosedXML sheet; in
            // DevExpress the sheet itself takes the copied content, so they stay valid.
            Xl.Delete();
            Xl = source.Xl.CopyTo(name, position);
        }

        public void MoveToBeginning() => Move(0);

        public void MoveToEnd() => Move(Xl.Workbook.Worksheets.Count - 1);

        /// <summary>An index outside the sheet list throws.</summary>
        public void Move(int index)
        {
            if (index < 0 || index >= Xl.Workbook.Worksheets.Count) throw new ArgumentOutOfRangeException(nameof(index));
            Xl.Position = index + 1;
        }

        public void MoveBefore(string name) => MoveNextTo(name, 0);

        public void MoveAfter(string name) => MoveNextTo(name, 1);

        private void MoveNextTo(string name, int offset)
        {
            var order = Xl.Workbook.Worksheets.OrderBy(w => w.Position).ToList();
            order.Remove(Xl);
            order.Insert(order.IndexOf(Xl.Workbook.Worksheet(name)) + offset, Xl);
            for (int i = 0; i < order.Count; i++) order[i].Position = i + 1;
        }
    }

    /// <summary>Worksheet.Range: ranges by reference or by edges.</summary>
    public class RangeProvider
    {
        private readonly Worksheet sheet;

        internal RangeProvider(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public CellRange this[string reference] => new CellRange(sheet, reference);

        public CellRange FromLTRB(int leftColumnIndex, int topRowIndex, int rightColumnIndex, int bottomRowIndex) =>
            new CellRange(sheet, sheet.Xl.Range(topRowIndex + 1, leftColumnIndex + 1, bottomRowIndex + 1, rightColumnIndex + 1).RangeAddress.ToString());
    }

    public class CellCollection
    {
        private readonly Worksheet sheet;

        internal CellCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Cell this[string reference]
        {
            get
            {
                var address = sheet.Xl.Cell(reference).Address;
                return new Cell(sheet, address.RowNumber, address.ColumnNumber);
            }
        }
    }

    public class RowCollection
    {
        private readonly Worksheet sheet;

        internal RowCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Row this[int index] => new Row(sheet, index + 1);

        /// <summary>Inserts count rows above the 0-based index.</summary>
        public void Insert(int index, int count) => sheet.Xl.Row(index + 1).InsertRowsAbove(count);
    }

    public class ColumnCollection
    {
        private readonly Worksheet sheet;

        internal ColumnCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Column this[int index] => new Column(sheet, index + 1);

        /// <summary>Inserts count columns left of the 0-based index.</summary>
        public void Insert(int index, int count) => sheet.Xl.Column(index + 1).InsertColumnsBefore(count);
    }

    public class Row : CellRange
    {
        private readonly int number;

        internal Row(Worksheet sheet, int number) : base(sheet, number + ":" + number)
        {
            this.number = number;
        }

        public bool Visible
        {
            get => !Sheet.Xl.Row(number).IsHidden;
            set { if (value) Sheet.Xl.Row(number).Unhide(); else Sheet.Xl.Row(number).Hide(); }
        }

        public Cell this[int columnIndex] => new Cell(Sheet, number, columnIndex + 1);
    }

    public class Column : CellRange
    {
        private readonly int number;

        internal Column(Worksheet sheet, int number) : base(sheet, XLHelper.GetColumnLetterFromNumber(number) + ":" + XLHelper.GetColumnLetterFromNumber(number))
        {
            this.number = number;
        }

        public bool Visible
        {
            get => !Sheet.Xl.Column(number).IsHidden;
            set { if (value) Sheet.Xl.Column(number).Unhide(); else Sheet.Xl.Column(number).Hide(); }
        }

        public Cell this[int rowIndex] => new Cell(Sheet, rowIndex + 1, number);
    }
}
