/*
 * Proxy settings panel that reloads its view model's settings each time it becomes visible. It
 * hides itself on cancel, on Escape, or after a save that succeeds. The view model is taken from
 * DataContext only when the panel becomes visible, so the password and save handlers rely on that
 * having happened first.
 */
using System.Windows;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class NetworkSettings
    {
        private NetworkSettingsViewModel _viewModel;

        public NetworkSettings()
        {
            InitializeComponent();

            ProxyPasswordBox.PasswordChanged += PasswordChanged;
            IsVisibleChanged += VisibilityChanged;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible matters here; hiding the panel does nothing.
            if (!(bool)e.NewValue)
            {
                return;
            }

            _viewModel = DataContext as NetworkSettingsViewModel;
            _viewModel?.LoadSettings();

            // Bring focus to the first control of the "Tab Chain"
            Focusable = true;
            IsTabStop = true;
            Focus();
            Keyboard.Focus(NoProxy);
            // Focus goes to NoProxy and then moves one step along the tab order, so the control
            // after NoProxy ends up focused.
            NoProxy.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // SecurePassword is copied to the view model on every change, because PasswordBox does
            // not expose its password as a bindable property.
            _viewModel.ProxyPassword = ProxyPasswordBox.SecurePassword;
        }

        private void OnCancelClicked(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void OnSaveClicked(object sender, RoutedEventArgs e)
        {
            // When SaveSettings returns false, the panel stays open.
            if(_viewModel.SaveSettings())
            {
                Visibility = Visibility.Hidden;
            }
        }

        private void OnKeyPressed(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                Visibility = Visibility.Hidden;
            }
        }
    }
}
