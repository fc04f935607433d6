/*
 * Passes the source's text form to the view and parses edited text back as an int.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDERIX.Toolkit.WPF.CustomControls.Converters
{
    [ValueConversion(typeof(string), typeof(int))]
    internal class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null source throws on ToString, and the catch shows an empty string.
                return value.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int outputValue;
            if (int.TryParse(value.ToString(), out outputValue))
            {
                return outputValue;
            }
            else
            {
                // -1 marks text that is not a whole int, for example 12a or a number beyond the
                // int range.
                return -1;
            }
        }
    }
}
