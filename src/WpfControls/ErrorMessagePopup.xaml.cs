/*
 * Closes the error message popup from its close handler; the constructor only loads the layout
 * defined in markup.
 */
using System.Windows;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class ErrorMessagePopup
    {
        public ErrorMessagePopup()
        {
            InitializeComponent();
        }

        private void CloseMessage(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
