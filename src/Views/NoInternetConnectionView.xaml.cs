/*
 * Code-behind for a no-connection panel. Its retry button asks the view model whether the
 * connection is still missing and hides the panel once it is back. The view model's spinner flag
 * stops retries from overlapping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Views
{
    public partial class NoInternetConnectionView : UserControl
    {
        public NoInternetConnectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads DataContext through the UI dispatcher so it can be called from any thread; it
        /// yields null when the DataContext is not this view model type.
        /// </summary>
        public NoInternetConnectionViewModel ViewModel => DispatcherHelper.UIDispatcher.Invoke(() => DataContext as NoInternetConnectionViewModel);

        private async void Retry_OnClick(object sender, RoutedEventArgs e)
        {
            // While a check is running the spinner is shown, so repeat clicks return here instead
            // of starting a second check.
            if (ViewModel.IsSpinnerVisible)
            {
                return;
            }

            try
            {
                ViewModel.IsSpinnerVisible = true;

                var hasNoInternetConnection = await ViewModel.HasNoInternetConnection();
                Visibility = hasNoInternetConnection ? Visibility.Visible : Visibility.Collapsed;
            }
            finally
            {
                // Runs even if the check throws, so the spinner and the retry guard are always
                // released.
                ViewModel.IsSpinnerVisible = false;
            }
        }
    }
}
