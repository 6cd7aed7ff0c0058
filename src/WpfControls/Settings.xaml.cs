/*
 * Settings toggle with a popup that closes when the user clicks an entry or presses Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void ClosePopupOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unchecks SettingsButton; OpenNetworkSettings reuses this, so choosing network
            // settings also clears the toggle.
            SettingsButton.IsChecked = false;
        }

        private void OpenNetworkSettings(object sender, MouseButtonEventArgs e)
        {
            ClosePopupOnMouseLeftButtonDown(sender, e);
        }

        private void OnPopupKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                // Escape closes the popup directly rather than through SettingsButton, so the
                // button's checked state is left unchanged.
                SettingsPopup.IsOpen = false;
            }
        }
    }
}
