using System.Text.RegularExpressions;

namespace DORDERIX.Toolkit.WPF.CustomControls.Utils
{
    internal class DigitalVerificationUtils
    {
        public static bool IsNumber(string text)
        {
            // True only if the whole text consists of digits. Null text throws.
            var regex = new Regex(@"\A[0-9]+\z");
            return regex.IsMatch(text);
        }
    }
}
