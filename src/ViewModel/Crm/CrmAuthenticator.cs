/*
 * Runs the CRM login. It takes the first CRM instance's login URL, opens the login view on it and
 * then asks the API for the authentication status. The performance event for showing the login
 * page is restarted before the view opens, and opening the view is timed through the logger.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public class CrmAuthenticator : ICrmAuthenticator
    {
        private const string ShowCrmLoginEvent = "Show CRM login page";

        private readonly IPerformanceCounterService _performanceCounterService;
        private readonly ICrmServiceWrapper _crmServiceWrapper;
        private readonly ILoggerService _loggerService;
        private readonly INavigationService _navigationService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;

        public CrmAuthenticator(
            IPerformanceCounterService performanceCounterService,
            ICrmServiceWrapper crmServiceWrapper,
            ILoggerService loggerService,
            INavigationService navigationService,
            ILannoliaApiLogicService lannoliaApiLogicService)
        {
            _performanceCounterService = performanceCounterService;
            _crmServiceWrapper = crmServiceWrapper;
            _loggerService = loggerService;
            _navigationService = navigationService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
        }

        /// <summary>
        /// An empty login URL throws ArgumentNullException before any view opens.
        /// </summary>
        public async Task<CrmAuthenticationStatus> RefreshToken()
        {
            CrmData data = await _crmServiceWrapper.GetCrmData();

            string loginUrl = data.Instance.Authentication.LoginUrl;

            if (loginUrl.IsNullOrEmpty())
            {
                throw new ArgumentNullException("LoginUrl", "The login url is null or empty");
            }

            _loggerService.Log("Starting login on url: " + loginUrl, LogLevel.Info);

            OpenLoginView(loginUrl);

            // One status call plus at most two retries gives three calls at most, with no delay
            // between them. The last status is returned even when it is still not Valid.
            var retryCount = 0;
            Authentication authentication = await _crmServiceWrapper.GetStatus();
            _loggerService.Log($"1st response GETSTATUS: {authentication.Status}", LogLevel.Info);

            while (authentication.Status != CrmAuthenticationStatus.Valid && retryCount < 2)
            {
                authentication = await _crmServiceWrapper.GetStatus();
                retryCount++;
                _loggerService.Log($"{retryCount} response GETSTATUS: {authentication.Status}", LogLevel.Info);
            }

            return authentication.Status;
        }

        private void OpenLoginView(string loginUrl = "")
        {
            StartShowCrmLoginEvent();

            _loggerService.RunAndTrackDuration(() =>
            {
                _navigationService.OpenLoginView(_lannoliaApiLogicService.Organization, loginUrl, true);
            }, null);
        }

        /// <summary>
        /// Any earlier event of the same name is removed first, so each login starts the event anew
        /// rather than meeting one already defined.
        /// </summary>
        private void StartShowCrmLoginEvent()
        {
            if (_performanceCounterService.IsEventDefined(ShowCrmLoginEvent))
            {
                _performanceCounterService.RemoveEvent(ShowCrmLoginEvent);
            }

            _performanceCounterService.StartEvent(ShowCrmLoginEvent);
        }
    }
}
