/*
 * Multi-binding converter that yields true when either of the first two bound values is true;
 * converting back returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DORDERIX.Toolkit.WPF.CustomControls.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class DatePickerMultiConvertor : IMultiValueConverter
    {
        /// <summary>
        /// values[0] and values[1] are both unboxed as bool, so at least two boolean inputs are
        /// required; a null or non-bool entry throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if ((Boolean)values[0] == true || (Boolean)values[1] == true)
            {
                return ((Boolean)values[0] == true || (Boolean)values[1] == true);
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
