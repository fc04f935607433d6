// Stand-in for DevExpress.Spreadsheet.PictureCollection and Picture, over ClosedXML pictures, and for
// DevExpress.Office.Utils.OfficeImage (what Picture.ExportToImage gives back).
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel.Drawings;

namespace DevExpress.Spreadsheet
{
    public class PictureCollection : IEnumerable<Picture>
    {
        private readonly Worksheet sheet;

        internal PictureCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The picture file placed with its top-left corner on the cell.</summary>
        public Picture AddPicture(string fileName, Cell topLeftCell) => new Picture(sheet, sheet.Xl.AddPicture(fileName).MoveTo(topLeftCell.Xl));

        public IList<Picture> GetPicturesByName(string name) => this.Where(p => p.Name == name).ToList();

        public IEnumerator<Picture> GetEnumerator() => sheet.Xl.Pictures.Select(p => new Picture(sheet, p)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Picture
    {
        private readonly Worksheet sheet;
        private readonly IXLPicture xl;

        internal Picture(Worksheet sheet, IXLPicture xl)
        {
            this.sheet = sheet;
            this.xl = xl;
        }

        public string Name => xl.Name;

        public Cell TopLeftCell => new Cell(sheet, xl.TopLeftCell.Address.RowNumber, xl.TopLeftCell.Address.ColumnNumber);

        /// <summary>In the workbook's unit (ClosedXML keeps pixels at 96 per inch).</summary>
        public float Width
        {
            // Width and Height can only be set here, and are cut down to whole pixels; a
            // DevExpress Picture can also read them.
            set => xl.Width = (int)(sheet.Workbook.ToPoints(value) * 96 / 72);
        }

        public float Height
        {
            set => xl.Height = (int)(sheet.Workbook.ToPoints(value) * 96 / 72);
        }

        public DevExpress.Office.Utils.OfficeImage ExportToImage()
        {
            xl.ImageStream.Position = 0;
            return new DevExpress.Office.Utils.OfficeImage(Image.FromStream(xl.ImageStream));
        }

        public void Delete() => xl.Delete();
    }
}

namespace DevExpress.Office.Utils
{
    public class OfficeImage
    {
        internal OfficeImage(System.Drawing.Image image)
        {
            NativeImage = image;
        }

        public System.Drawing.Image NativeImage { get; }
    }
}
