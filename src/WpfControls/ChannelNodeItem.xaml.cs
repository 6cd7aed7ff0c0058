/*
 * One asset, folder or collection in a tab list. Its DataContext is a ChannelNodeItemViewModel:
 * the check box is bound to IsChecked (the row's owner also toggles it on a click elsewhere in the
 * row and on Space), and "Show" opens the asset preview through AssetClickCommand without toggling
 * the row. It accepts dropped files, so the uploads tab can use a folder row as a drop target.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class ChannelNodeItem : UserControl
    {
        public ChannelNodeItem()
        {
            InitializeComponent();
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Keeps the press on "Show" from reaching the row, which would toggle the selection.
            e.Handled = true;
        }
    }
}
