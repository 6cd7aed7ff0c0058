/*
 * Picks the mouse cursor for a channel tree node from three bound values: folder, collection and
 * checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.Converters
{
    public class ChannelNodeIsFolderIsCollectionIsCheckedToHandCursor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var isFolder = values[0] as bool?;
            var isCollection = values[1] as bool?;
            var isChecked = values[2] as bool?;

            // Hand only when checked is exactly false and the node is a folder or collection; a
            // null or non-bool checked value gives Arrow, e.g. (true, false, null) gives Arrow.
            if (isChecked == false && (isFolder == true || isCollection == true))
            {
                return Cursors.Hand;
            }

            return Cursors.Arrow;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
