using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lannolia.OutlookDesktopAddIn.Converters
{
    /// <summary>
    /// Collapsed for true, Visible for false (and for anything that is not a bool).
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is Visibility visibility && visibility == Visibility.Visible);
        }
    }
}
