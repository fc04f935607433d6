/*
 * Shows a numeric source as decimal text and parses edited text back into a double, falling back
 * to 0 on either side when conversion fails.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDERIX.Toolkit.WPF.CustomControls.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    internal class DoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Convert.ToDecimal rounds a double to 15 significant digits, so 0.1 shows as 0.1.
                // NaN, infinity or values beyond the decimal range throw, and the catch shows 0.
                decimal returnValue = System.Convert.ToDecimal(value);
                return returnValue.ToString();
            }
            catch (Exception)
            {
                return "0";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double outputValue;
            if (double.TryParse(value.ToString(), out outputValue))
            {
                return outputValue;
            }
            else
            {
                return 0;
            }
        }
    }
}
