/*
 * Multi-binding converter that returns the hand cursor when at least one bound value is a boolean
 * true, and the arrow cursor otherwise; it converts one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.Converters
{
    public class BooleanOrOperationToHandCursor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // OfType<bool?> drops nulls and non-boolean values, so an empty array, or one holding
            // only false, null or other types, gives the arrow.
            return values.OfType<bool?>().Any(boolValue => boolValue == true)
                ? Cursors.Hand
                : Cursors.Arrow;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
