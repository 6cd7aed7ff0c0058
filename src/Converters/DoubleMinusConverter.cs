/*
 * Subtracts each later bound double from the first and clamps the result at zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lannolia.OutlookDesktopAddIn.Converters
{
    public class DoubleMinusConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unset inputs count as zero, so an unresolved binding neither throws here nor changes
            // the total.
            var lhs = values[0] != DependencyProperty.UnsetValue ? (double)values[0] : 0;

            for (var i = 1; i < values.Length; i++)
            {
                if (values[i] != DependencyProperty.UnsetValue)
                {
                    lhs -= (double)values[i];
                }
            }

            // For example, inputs 300, 120 and 200 give -20, which is returned as 0.
            return Math.Max(0, lhs);
        }

        public object[] ConvertBack(object values, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
