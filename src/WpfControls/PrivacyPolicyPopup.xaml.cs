/*
 * Privacy policy window that closes when its IPrivacyPolicyViewModel raises Close. It subscribes
 * on load and unsubscribes on closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class PrivacyPolicyPopup : Window
    {
        public PrivacyPolicyPopup()
        {
            InitializeComponent();
            Loaded += WindowLoaded;
            Closing += WindowClosing;
        }

        IPrivacyPolicyViewModel ViewModel => DataContext as IPrivacyPolicyViewModel;

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // While consent is Decline, closing is cancelled and the subscription stays, so a
            // later Close event still reaches OnClose.
            if (ViewModel.UserConsent == Infrastructure.Enums.UserConsent.Decline)
            {
                e.Cancel = true;
                return;
            }

            ViewModel.Close -= OnClose;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Close += OnClose;
        }

        private void OnClose(object sender, EventArgs eventArgs)
        {
            Close();
        }
    }
}
