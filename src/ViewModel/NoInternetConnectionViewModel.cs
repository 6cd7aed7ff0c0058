/*
 * Checks network connectivity through the API service, stores the result and raises an event when
 * it changes, and sends a messenger message when the user asks for network settings.
 * HasNoInternetConnection awaits the service check, then assigns IsNetworkGone, whose setter
 * raises InternetConnectionStatusChanged. IsSpinnerVisible notifies bound views through
 * property-changed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class NoInternetConnectionViewModel : ViewModelBase
    {
        private bool _isSpinnerVisible;
        private bool _isNetworkGone;
        public readonly ILannoliaApiLogicService LannoliaApiLogicService;

        public event EventHandler<bool> InternetConnectionStatusChanged;

        public NoInternetConnectionViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService)
        {
            LannoliaApiLogicService = lannoliaApiLogicService;
            OpenNetworkSettingsCommand = new RelayCommand(ShowNetworkSettingsExecuted);
        }

        public ICommand OpenNetworkSettingsCommand { get; }
        public bool IsNetworkGone
        {
            get => _isNetworkGone;
            set
            {
                // The event fires only when the value differs from the stored one, so repeated
                // identical results raise nothing; handlers run before the field updates, so
                // reading IsNetworkGone inside a handler still returns the old value.
                if (_isNetworkGone != value)
                {
                    OnInternetConnectionStatusChanged(value);
                }

                _isNetworkGone = value;
            }
        }
        public bool IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            set
            {
                _isSpinnerVisible = value;
                RaisePropertyChanged();
            }
        }
        public async Task<bool> HasNoInternetConnection()
        {
            // The comparison inverts the result, so a successful connectivity check gives false.
            var isNetworkGone = await LannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync() == false;
            IsNetworkGone = isNetworkGone;
            return isNetworkGone;
        }

        private void OnInternetConnectionStatusChanged(bool noInternetConnection)
        {
            InternetConnectionStatusChanged?.Invoke(this, noInternetConnection);
        }

        private void ShowNetworkSettingsExecuted()
        {
            // Opening the popup is left to subscribers of OpenNetworkSettingsPopup on the default
            // messenger.
            Messenger.Default.Send(new OpenNetworkSettingsPopup());
        }
    }

    public class OpenNetworkSettingsPopup
    { }
}
