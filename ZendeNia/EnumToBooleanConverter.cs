/*
 * Lets an enum property drive radio buttons: Convert yields true when the value equals
 * ConverterParameter, and ConvertBack returns that parameter only for true, otherwise leaving the
 * source untouched.
 */
using System;
using System.Windows.Data;

namespace ZendeNia
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
