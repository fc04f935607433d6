using System.Text.RegularExpressions;

namespace DORDERIX.Toolkit.WPF.CustomControls.Utils
{
    internal class DigitalVerificationUtils
    {
        public static bool IsNumber(string text)
        {
            // True if any digit appears anywhere, so "a1" passes. Null text throws.
            var regex = new Regex("[0-9]+");
            return regex.IsMatch(text);
        }
    }
}
