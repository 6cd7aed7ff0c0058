/*
 * The "check for updates" popup. MainView sets its DataContext to the updates view model and shows
 * it; the popup hides itself (Collapsed, which MainView checks before showing it again) on Done,
 * on the close button, on Escape, and after starting the download of a newer version.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class CheckForUpdates : UserControl
    {
        public CheckForUpdates()
        {
            InitializeComponent();
        }

        private ICheckForUpdatesViewModel ViewModel => DataContext as ICheckForUpdatesViewModel;

        private void OnDownloadNowClicked(object sender, RoutedEventArgs e)
        {
            ViewModel?.DownloadTheNewVersion();
            Hide();
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void OnKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Hide();
            }
        }

        private void Hide()
        {
            ViewModel?.Cleanup();
            Visibility = Visibility.Collapsed;
        }
    }
}
