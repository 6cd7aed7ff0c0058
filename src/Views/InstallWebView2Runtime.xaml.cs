/*
 * Dialog shown when no WebView2 runtime is installed (WebBrowserHelper): it explains that the
 * runtime is needed and links to its download page, which opens in the default browser.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Lannolia.OutlookDesktopAddIn.Views
{
    public partial class InstallWebView2Runtime : Window
    {
        public InstallWebView2Runtime()
        {
            InitializeComponent();
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
