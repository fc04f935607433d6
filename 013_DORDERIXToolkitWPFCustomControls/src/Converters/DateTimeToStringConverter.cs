/*
 * Shows a DateTime as text in the fixed pattern yyyy-MM-dd HH:mm:ss and parses edited text back
 * into a DateTime.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDERIX.Toolkit.WPF.CustomControls.Converters
{
    [ValueConversion(typeof(string), typeof(DateTime))]
    internal class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null source shows the current time. A value that is not a DateTime fails the
                // cast, and the catch returns an empty string.
                DateTime returnValue = value == null ? DateTime.Now : (DateTime)value;
                return returnValue.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime outputValue;
            // TryParse uses the thread's current culture, not the culture argument. Text that
            // fails to parse yields DateTime.MinValue.
            if (DateTime.TryParse(value.ToString(), out outputValue))
            {
                return outputValue;
            }
            else
            {
                return DateTime.MinValue;
            }
        }
    }
}
