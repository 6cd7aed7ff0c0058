/*
 * Two converters compare a bound enum value with the converter parameter, one giving a bool and
 * the other a Visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lannolia.OutlookDesktopAddIn.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            // Equals is object equality, so the parameter must be the same enum type and value; a
            // plain string parameter from XAML never matches.
            return value != null && value.GetType().IsEnum && Equals(value, trueValue);
        }

        public object ConvertBack(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            // Non-matching, null or non-enum values all give Collapsed, never Hidden.
            return value != null && value.GetType().IsEnum && Equals(value, trueValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
