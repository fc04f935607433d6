using System.Drawing;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 颜色文本（"#FF0000"、"Red"）与颜色之间的转换。
    /// </summary>
    internal static class ColorMap
    {
        internal static Color Convert(string color) => ColorTranslator.FromHtml(color);

        /// <summary>Excel 的 OLE 颜色值（R + G*256 + B*65536）。</summary>
        internal static int ToOle(string color) => ColorTranslator.ToOle(Convert(color));
    }
}
