/*
 * Drives the sign-in page: the public redirect checks test a navigated URI string, and Login turns
 * a URI into credentials, signs in, and keeps the session only if the organization allows plugin
 * email sharing. Login shares one task between overlapping calls and does nothing after a success.
 * It also starts and stops performance counter events for page loading, and every redirect check
 * writes its result and the masked URI to the log.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly IPerformanceCounterService _performanceCounterService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly IDeviceEventTrackingService _deviceEventTrackingService;
        private bool _isSpinnerVisible;
        private bool _isSuccesfullyLoggedIn;
        private Task<bool> _loginTask;

        public LoginViewModel(ILannoliaApiLogicService lannoliaApiLogicService,
            ILoggerService loggerService,
            ITelemetryService telemetryService,
            IPerformanceCounterService performanceCounterService,
            IDeviceEventTrackingService deviceEventTrackingService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            LoggerService = loggerService;
            TelemetryService = telemetryService;
            _performanceCounterService = performanceCounterService;
            _deviceEventTrackingService = deviceEventTrackingService;
        }

        public string RedirectUri
        {
            get
            {
                return _lannoliaApiLogicService.RedirectUri;
            }
        }

        public bool IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            set => Set(ref _isSpinnerVisible, value);
        }

        public ILoggerService LoggerService { get; }

        public ITelemetryService TelemetryService { get; }

        public bool IsCrmLogin { get; set; }

        public async Task Login(Uri uri)
        {
            // Once a login has succeeded, further calls return at once without contacting the
            // service again.
            if (_isSuccesfullyLoggedIn) return;

            // A login still running is reused, so a second call while the first is pending awaits
            // the same task; only a missing or completed task starts a new attempt, which lets a
            // failed login be retried.
            if (_loginTask == null || _loginTask.IsCompleted) _loginTask = LoginAsync(uri);

            if (_loginTask != null) _isSuccesfullyLoggedIn = await _loginTask;
        }

        public string GetAuthorizationLink()
        {
            return _lannoliaApiLogicService.GetAuthorizationLink();
        }

        public void StartLoadingPageEvent()
        {
            _performanceCounterService.StartEvent("Login page loading");
        }

        public void StopAndLogLoadingPageEvent()
        {
            // Stopping is skipped when the counter service reports the event as not defined, so
            // calling this without StartLoadingPageEvent does nothing.
            if (_performanceCounterService.IsEventDefined("Login page loading"))
            {
                _performanceCounterService.StopAndLogEvent("Login page loading");
            }
        }

        public void HandleLoadedLoginPageEvent()
        {
            _performanceCounterService.StopEvent("Show login page");
            _performanceCounterService.LogEvent("Show login page");
        }

        public bool UriStartsWithRedirectUri(string uri)
        {
            // False whenever no redirect URI is configured, so this check and
            // RedirectUriIsEmptyAndUriHasCode never both return true.
            var response = RedirectUri.IsNotNullOrEmpty() && uri.StartsWith(RedirectUri);
            LogUriMaskedInfo(nameof(UriStartsWithRedirectUri), response, uri);
            return response;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this means: no redirect URI, and either a ?code=
        /// query on a URI without /salesforce, or any accessToken= part. Example with an empty
        /// redirect URI: .../callback?code=1 matches, .../salesforce?code=1 does not,
        /// .../salesforce#accessToken=1 does.
        /// </summary>
        public bool RedirectUriIsEmptyAndUriHasCode(string uri)
        {
            // For Salesforce legacy auth redirect url is full login url. so if uri contains /salesforce than it is full redirect url.
            var response = RedirectUri.IsNullOrEmpty() &&
                           (uri.Contains("?code=") && !uri.Contains("/salesforce") || uri.Contains("accessToken="));
            LogUriMaskedInfo(nameof(RedirectUriIsEmptyAndUriHasCode), response, uri);
            return response;
        }

        public bool RedirectUriSalesforce(string uri)
        {
            // Matches URIs carrying apiKey= but no ?code= query, and ignores RedirectUri entirely.
            var response = !uri.Contains("?code=") && uri.Contains("apiKey=");
            LogUriMaskedInfo(nameof(RedirectUriSalesforce), response, uri);
            return response;
        }

        private async Task<bool> LoginAsync(Uri uri)
        {
            try
            {
                // The feature flag is set before signing in and cleared again only when the
                // organization turns plugin email sharing off.
                _lannoliaApiLogicService.HasPluginEmailSharingFeature = true;
                var loginModel = uri.ExtractLoginCredentials();
                await _lannoliaApiLogicService.LoginAsync(loginModel);

                var userModel = await _lannoliaApiLogicService.GetUserModel();
                var organizationModel = await _lannoliaApiLogicService.GetOrganizationModelAsync();

                // Organizations without plugin email sharing are logged out right after a
                // successful sign-in and the attempt counts as failed, so Login tries again on its
                // next call.
                if (!organizationModel.PluginEmailSharing)
                {
                    _lannoliaApiLogicService.HasPluginEmailSharingFeature = false;
                    _lannoliaApiLogicService.LogOut();
                    return false;
                }
                
                // The device is registered only for accepted logins, keyed by the signed-in user's
                // id.
                await _deviceEventTrackingService.RegisterDeviceId(userModel.UserId);
                return true;
            }
            catch (Exception ex)
            {
                // A failure in any step above is logged, reported to telemetry and turned into
                // false instead of propagating to Login.
                LoggerService.Log(ex, LogLevel.Error);
                await TelemetryService.NotifyAsync(ex);

                return false;
            }
        }

        private void LogUriMaskedInfo(string checkName, bool response, string uri)
        {
            // The string must parse as an absolute URI, because the Uri constructor throws
            // otherwise and the calling check would throw before returning.
            LoggerService.Log($"{checkName}[{response}] '{new Uri(uri).MaskSensitiveInfo()}'", LogLevel.Info);
        }
    }
}
