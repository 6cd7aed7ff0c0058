/*
 * Shows a dismissible notice about a newer add-in version: Initialize fetches the latest released
 * version, compares it with the running assembly's version, and shows the notice while that
 * release has been dismissed fewer than three times. The release and its dismiss count are stored
 * through the data repository, and the count restarts at zero whenever a different release
 * appears. The commands open the download URL or record one more dismissal.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class NewVersionCheckViewModel : ViewModelBase, INewVersionCheckViewModel
    {
        private readonly IAssemblyVersionService _assemblyVersionService;
        private readonly IBrowserService _browserService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ILannoliaDataRepository _lannoliaDataRepository;
        private OutlookVersionModel _lastAvailableVersionModel;
        private string _newVersionDescription;
        private int? _dismissesCount;

        public NewVersionCheckViewModel(IBrowserService browserService, ILannoliaApiLogicService lannoliaApiLogicService, ILannoliaDataRepository lannoliaDataRepository, IAssemblyVersionService assemblyVersionService)
        {
            _browserService = browserService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _lannoliaDataRepository = lannoliaDataRepository;
            _assemblyVersionService = assemblyVersionService;
            DownloadNewVersionCommand = new RelayCommand(DownloadNewVersionCommandExecuted);
            CloseCommand = new RelayCommand(CloseCommandExecuted);
        }

        public bool IsNewerVersionNotificationVisible
        {
            // Computed from IsNewVersionAvailable and the EncryptionHelper install check with no
            // backing field, so code that changes either input raises its change notification by
            // hand.
            get { return IsNewVersionAvailable && EncryptionHelper.IsInstalledUsingExe(); }
        }

        public bool IsNewVersionAvailable { get; set; }

        public ICommand DownloadNewVersionCommand { get; }

        public string NewVersionDescription
        {
            get => _newVersionDescription;
            set => Set(ref _newVersionDescription, value);
        }

        public ICommand CloseCommand { get; }

        public async Task Initialize()
        {
            try
            {
                _lastAvailableVersionModel = await _lannoliaApiLogicService.GetAvailablePluginVersionAsync();
                var lastReleasedVersion = new Version(_lastAvailableVersionModel.Version);
                var currentVersion = _assemblyVersionService.GetCurrentVersion();

                // ResetDismissesCount runs before the count is read, so a newly seen release
                // starts from zero; stored counts 0, 1 and 2 show the notice, 3 hides it.
                if (lastReleasedVersion.IsHigherThan(currentVersion))
                {
                    ResetDismissesCount(lastReleasedVersion);

                    _dismissesCount = _lannoliaDataRepository.GetDismissesNewVersionCount();
                    if (!_dismissesCount.HasValue || _dismissesCount < 3)
                    {
                        IsNewVersionAvailable = true;
                        NewVersionDescription = _lastAvailableVersionModel.Description ?? Resources.NewAddInVersionAvailable;
                    }
                }
            }
            finally
            {
                // Raised in finally so the view re-evaluates visibility even when fetching or
                // parsing the version throws; the exception still reaches the caller.
                RaisePropertyChanged(() => IsNewerVersionNotificationVisible);
            }
        }

        private void DownloadNewVersionCommandExecuted()
        {
            // If Initialize has not loaded a model, null is passed as the URL.
            _browserService.OpenBrowser(_lastAvailableVersionModel?.Url);
        }

        private void CloseCommandExecuted()
        {
            // Each close adds one dismissal for the current release, so the third close saves 3
            // and the next Initialize keeps the notice hidden. A count that was never read stays
            // null after the increment, and GetValueOrDefault then saves zero.
            _dismissesCount++;
            _lannoliaDataRepository.SaveDismissesNewVersionCount(_dismissesCount.GetValueOrDefault());

            IsNewVersionAvailable = false;
            RaisePropertyChanged(() => IsNewerVersionNotificationVisible);
        }


        private void ResetDismissesCount(Version lastReleasedVersion)
        {
            var storedLastReleasedVersion = _lannoliaDataRepository.GetLastReleasedVersion();
            // Version's != compares component values, so a stored string parsing to the same
            // version keeps the count; a missing or different stored version is replaced and the
            // count reset to zero.
            if ((storedLastReleasedVersion == null) || (lastReleasedVersion != new Version(storedLastReleasedVersion)))
            {
                _lannoliaDataRepository.SaveLastReleasedVersion(lastReleasedVersion.ToString());
                _lannoliaDataRepository.SaveDismissesNewVersionCount(0);
            }
        }
    }
}
