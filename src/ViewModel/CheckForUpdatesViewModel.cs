/*
 * Drives an update-check popup. CheckForUpdates fetches the latest available add-in version from
 * the API service and compares it with the running assembly's version. It then sets the title, the
 * version text and three visibility flags that the view binds to. IsAdminNotificationVisible has
 * no field of its own and is computed from those three flags, so each flag setter re-raises its
 * notification. The fetched model is kept in a field so that DownloadTheNewVersion can open its
 * Url afterwards. Cleanup resets the flags between popup openings.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class CheckForUpdatesViewModel : ViewModelBase, ICheckForUpdatesViewModel
    {
        private bool _isSpinnerVisible;
        private bool _isDoneButtonVisible;
        private bool _isDownloadNowButtonVisible;
        private string _popupTitle;
        private string _newVersion;
        private OutlookVersionModel _lastAvailableVersionModel;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly IAssemblyVersionService _assemblyVersionService;
        private readonly IBrowserService _browserService;

        public CheckForUpdatesViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            IAssemblyVersionService assemblyVersionService,
            IBrowserService browserService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _assemblyVersionService = assemblyVersionService;
            _browserService = browserService;
        }

        public bool IsSpinnerVisible
        {
            get { return _isSpinnerVisible; }
            set
            {
                Set(ref _isSpinnerVisible, value);
                // IsAdminNotificationVisible has no backing field, so bindings learn of its change
                // only through this extra notification; the two setters below do the same.
                RaisePropertyChanged(() => IsAdminNotificationVisible);
            }
        }

        public bool IsDoneButtonVisible
        {
            get { return _isDoneButtonVisible; }
            set
            {
                Set(ref _isDoneButtonVisible, value);
                RaisePropertyChanged(() => IsAdminNotificationVisible);
            }
        }

        public bool IsDownloadNowButtonVisible
        {
            get { return _isDownloadNowButtonVisible; }
            set
            {
                Set(ref _isDownloadNowButtonVisible, value);
                RaisePropertyChanged(() => IsAdminNotificationVisible);
            }
        }

        public string PopupTitle
        {
            get { return _popupTitle; }
            set { Set(ref _popupTitle, value); }
        }

        public string NewVersion
        {
            get { return _newVersion; }
            set { Set(ref _newVersion, value); }
        }

        /// <summary>
        /// True only while the spinner, the Done button and the Download button are all hidden. For
        /// example, if Cleanup ran and CheckForUpdates then throws, the finally block clears the
        /// spinner and this becomes true.
        /// </summary>
        public bool IsAdminNotificationVisible => 
            !IsSpinnerVisible && !IsDoneButtonVisible && !IsDownloadNowButtonVisible;

        public async Task CheckForUpdates()
        {
            IsSpinnerVisible = true;
            PopupTitle = Resources.CheckingForUpdates;

            try
            {
                // Stored in a field so DownloadTheNewVersion can reach its Url later; if this call
                // throws, the exception propagates after the finally block hides the spinner.
                _lastAvailableVersionModel = await _lannoliaApiLogicService.GetAvailablePluginVersionAsync();

                var currentVersion = _assemblyVersionService.GetCurrentVersion();
                // new Version throws on a string it cannot parse, such as null or empty, and that
                // also leaves both button flags as they were.
                var lastAvailableVersion = new Version(_lastAvailableVersionModel.Version);

                // Version compares component by component, so 2.10.0 is greater than 2.9.5; the
                // text shows the higher of the two versions, or the current one when they are
                // equal.
                if (lastAvailableVersion > currentVersion)
                {
                    NewVersion = string.Format(Resources.Version, _lastAvailableVersionModel.Version);
                }
                else
                {
                    NewVersion = string.Format(Resources.Version, currentVersion.ToString());
                }

                PopupTitle = GetPopupTitle(lastAvailableVersion, currentVersion);

                // With latest 1.5 against current 1.4, Download is shown only when
                // IsInstalledUsingExe returns true; otherwise neither this nor Done is shown.
                IsDownloadNowButtonVisible = lastAvailableVersion > currentVersion 
                    && EncryptionHelper.IsInstalledUsingExe();

                // Done and Download never appear together, since Done needs the latest version to
                // be no newer than the current one.
                IsDoneButtonVisible = lastAvailableVersion <= currentVersion;
            }
            finally
            {
                IsSpinnerVisible = false;
            }
        }

        public void DownloadTheNewVersion()
        {
            // Passes null when no check has stored a model yet.
            _browserService.OpenBrowser(_lastAvailableVersionModel?.Url);
        }

        /// <summary>
        /// Hides all three elements, so IsAdminNotificationVisible turns true until the next check;
        /// PopupTitle and NewVersion keep their last values.
        /// </summary>
        public void Cleanup()
        {
            IsDoneButtonVisible = false;
            IsDownloadNowButtonVisible = false;
            IsSpinnerVisible = false;
        }

        /// <summary>
        /// Equal versions count as up to date, the same condition that shows the Done button.
        /// </summary>
        private string GetPopupTitle(Version lastAvailableVersion, Version currentVersion)
        {
            return lastAvailableVersion <= currentVersion 
                ? Resources.YouAreUpToDate
                : Resources.NewAddInVersionAvailable;
        }
    }
}
