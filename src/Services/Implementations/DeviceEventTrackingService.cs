/*
 * Registers this installation as a device with the Lannolia API and reports app-usage events for
 * it. Initialize must run once before TrackDeviceEvent: it creates the shared
 * DeviceEventTrackModel, carries over a draft's start time, and flags the model initialized, and a
 * second call throws. RegisterDeviceId registers a device only when no device id is stored or the
 * stored model string holds a different app version. It then saves the returned id and the model
 * string in the repository. TrackDeviceEvent sends a "used" event for that stored id, spanning the
 * tracked start and end times.
 */
using System;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class DeviceEventTrackingService : IDeviceEventTrackingService
    {
        private readonly ILannoliaApiService _apiService;
        private readonly IAssemblyVersionService _assemblyVersionService;
        private readonly ILoggerService _loggerService;
        private readonly ILannoliaDataRepository _lannoliaDataRepository;

        public DeviceEventTrackingService(ILannoliaApiService apiService, 
                                          IAssemblyVersionService assemblyVersionService,
                                          ILoggerService loggerService,
                                          ILannoliaDataRepository lannoliaDataRepository)
        {
            _apiService = apiService;
            _assemblyVersionService = assemblyVersionService;
            _loggerService = loggerService;
            _lannoliaDataRepository = lannoliaDataRepository;
        }

        /// <summary>
        /// TrackDeviceEvent reads this without a null check, so Initialize must have set it before
        /// any event is tracked.
        /// </summary>
        public DeviceEventTrackModel DeviceEventTrackModel { get; set; }

        public void Initialize(MailDraft mailDraft)
        {
            // A null model or one not yet flagged is accepted; only a model already flagged
            // initialized is rejected.
            if (DeviceEventTrackModel != null && DeviceEventTrackModel.IsInitialized)
            {
                _loggerService.Log(
                    "Trying initialize device event tracking service that is already initialized!",
                    LogLevel.Error);

                throw new InvalidOperationException("Cannot initialize device event tracking. This instance is already initialized");
            }

            DeviceEventTrackModel = new DeviceEventTrackModel();
            if (mailDraft != null)
            {
                // Only the start time is carried over, and it stays null when the draft has no
                // model. The end time is reset to null regardless.
                DeviceEventTrackModel.StartUtcTimeUsedPlugin = mailDraft.DeviceEventTrackModel?.StartUtcTimeUsedPlugin;
            }

            DeviceEventTrackModel.EndUtcTimeUsedPlugin = null;
            
            DeviceEventTrackModel.IsInitialized = true;
        }

        public async Task RegisterDeviceId(string userId)
        {
            if (CanBeRegisteredDeviceId())
            {
                await CreateDeviceAsync(userId);
            }
        }

        public async Task TrackDeviceEvent()
        {
            if (!DeviceEventTrackModel.IsInitialized)
            {
                _loggerService.Log(
                    "Trying to track device event without initializing!",
                    LogLevel.Error);

                throw new InvalidOperationException("Cannot track event while instance tracking class is not initialized yet");
            }

            // Null times fall back to the current UTC time, so a model with neither time produces
            // an event whose start and end are both roughly now.
            var registerEvent = new RegisterDeviceEventModel
            {
                Action = "used",
                Context = "app",
                StartedAt = (DeviceEventTrackModel.StartUtcTimeUsedPlugin ?? DateTime.UtcNow).ConvertToUnixTimestamp(),
                EndedAt = (DeviceEventTrackModel.EndUtcTimeUsedPlugin ?? DateTime.UtcNow).ConvertToUnixTimestamp(),
            };

            // The device id comes from the repository, where CreateDeviceAsync saves it after
            // registration.
            await _apiService.RegisterDeviceEventAsync(_lannoliaDataRepository.GetDeviceId(), registerEvent);
        }

        private string GetAppVersion()
        {
            return _assemblyVersionService.GetCurrentVersion().ToString();
        }

        private string GetOutlookVersionName()
        {
            return _assemblyVersionService.GetOutlookVersionName();
        }

        private string GetModel()
        {
            return $"OutlookCOMPlugin/{GetAppVersion()} {GetOsName()}/{GetChasisType()}";
        }

        private string GetAppDistributionType()
        {
            return "release";
        }

        private async Task CreateDeviceAsync(string userId)
        {
            // AppVersion and AppRevision both receive the same full assembly version string.
            var deviceModel = new RegisterDeviceModel
            {
                AppVersion = GetAppVersion(),
                AppDistributionType = GetAppDistributionType(),
                OperationSystem = "windows",
                Type = "tablet",
                App = GetOutlookVersionName(),
                Model = GetModel(),
                AppRevision = GetAppVersion()
            };

            RegisterDeviceResponse deviceResponse = await _apiService.RegisterDeviceAsync(userId, deviceModel);
            // The id is saved even when the response or its DeviceId is null. The model string is
            // kept for later version comparison.
            _lannoliaDataRepository.SaveDeviceIdAndUserModel(deviceResponse?.DeviceId, deviceModel.Model);
        }

        private string GetOsName()
        {
            return _assemblyVersionService.GetOsName();
        }

        private string GetChasisType()
        {
            return _assemblyVersionService.GetChasisType();
        }

        /// <summary>
        /// Returns true when no device id is stored (null or empty), or when the stored model's
        /// version differs from the running assembly version. It returns false only when an id
        /// exists and the versions match.
        /// </summary>
        private bool CanBeRegisteredDeviceId()
        {
            if (!string.IsNullOrEmpty(_lannoliaDataRepository.GetDeviceId()))
            {
                var savedAppVersion = _lannoliaDataRepository.GetUserDevice()?.Split('/')[1].Split(' ')[0];
                if (savedAppVersion != GetAppVersion())
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }
    }
}
