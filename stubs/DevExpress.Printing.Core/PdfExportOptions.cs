// Stand-in for DevExpress.XtraPrinting.PdfExportOptions and PdfJpegImageQuality (DevExpress.Printing.Core).
namespace DevExpress.XtraPrinting
{
    public enum PdfJpegImageQuality
    {
        Lowest,
        Low,
        Medium,
        High,
        Highest
    }

    public class PdfExportOptions
    {
        public PdfJpegImageQuality ImageQuality { get; set; } = PdfJpegImageQuality.Highest;
    }
}
