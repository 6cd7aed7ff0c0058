/*
 * Code-behind for the organization entry screen, which receives its view model through the
 * constructor. It tells that view model whether the embedded browser engine is version 11 and
 * gives it a warning callback. It opens the network settings, language settings and no-connection
 * overlays when matching MVVM Light messages arrive, each time marshalling to the UI thread and
 * setting the overlay's DataContext from a child view model before showing it. Pressing Return
 * runs the continue command when it is allowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Views
{
    public partial class OrganizationView : UserControl
    {
        public OrganizationView(OrganizationViewModel organizationViewModel)
        {
            InitializeComponent();
            DataContext = organizationViewModel;
            ViewModelLocator.LoggerService.Log($"Initializing {GetType().Name}", LogLevel.Info);
            // DataContext must be assigned before this point, because ViewModel reads it and would
            // otherwise be null.
            ViewModel.IsIEVersionCompartible = IsIE11Installed();
            ViewModel.ShowIEErrorAction = ShowIncompartibleIEErrorMessage;
            // Each registration uses this view as recipient and routes one message type to the
            // matching overlay handler below.
            Messenger.Default.Register<OpenNetworkSettingsPopup>(this, OpenNetworkPopup);
            Messenger.Default.Register<OpenLanguageSettingsPopup>(this, OpenLanguagesPopup);
            Messenger.Default.Register<OpenNoInternetConnectionView>(this, OpenNoInternetConnection);
        }
        
        public OrganizationViewModel ViewModel => DataContext as OrganizationViewModel;

        private bool IsIE11Installed()
        {
            using (var wb = new System.Windows.Forms.WebBrowser())
            {
                // The WinForms WebBrowser reports the installed Internet Explorer engine version;
                // only a major version of exactly 11 counts, so 10 or 9 yields false.
                return wb.Version.Major == 11;
            }
        }

        private void ShowIncompartibleIEErrorMessage()
        {
            var text =
                "Login page could not be displayed as IE version is outdated. Please update IE version to 11 to continue.";
            var title = "Incompatible version of Internet Explorer";
            System.Windows.MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        
        private void Organization_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return is only forwarded when CanExecute allows it, so an invalid state ignores the
            // key.
            if (e.Key == Key.Return && ViewModel.ContinueCommand.CanExecute(null))
                ViewModel.ContinueCommand.Execute(null);
        }
        
        private void OpenNetworkPopup(OpenNetworkSettingsPopup arg)
        {
            // Messages may arrive on any thread; CheckBeginInvokeOnUI runs the action inline on
            // the UI thread or queues it there otherwise.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ProxyPopup.DataContext = ViewModel.NetworkSettingsViewModel;
                if (ProxyPopup.Visibility != Visibility.Visible)
                    ProxyPopup.Visibility = Visibility.Visible;
                NetworkSettingsPopupGrid.Visibility = Visibility.Visible;
            });
        }

        private void OpenLanguagesPopup(OpenLanguageSettingsPopup arg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                LanguageSettingsPopup.DataContext = ViewModel.LanguageSettingsViewModel;
                LanguageSettingsPopup.Visibility = Visibility.Visible;
            });
        }

        private void OpenNoInternetConnection(OpenNoInternetConnectionView arg)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                NoInternetConnectionView.DataContext = ViewModel.NoInternetConnectionViewModel;
                if (NoInternetConnectionView.Visibility == Visibility.Collapsed)
                    NoInternetConnectionView.Visibility = Visibility.Visible;
                NoInternetConnectionView.Visibility = Visibility.Visible;
            });
        }

        private void ProxyPopupVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Copies the boolean new value onto the surrounding grid, with true showing it and
            // false collapsing it.
            NetworkSettingsPopupGrid.Visibility = (bool) e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OrganizationTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            OrganizationTextBox.Focus();
        }

        private void NoInternetConnectionViewVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Maps the boolean new value to Visible or Collapsed for the no-connection view.
            NoInternetConnectionView.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
    
}
