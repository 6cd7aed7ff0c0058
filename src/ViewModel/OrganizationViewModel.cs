/*
 * Drives the sign-in step where the user types an organization name. The Continue command checks
 * the IE compatibility flag, network connectivity, the name's format and its existence on the
 * server, in that order. Only then does it store the name in the API logic service and open the
 * login view. Results from the login view come back as messenger messages: a closed login form
 * becomes either a main-view navigation or an error, and a login exception becomes the shown
 * error. Most failures are reported through the inherited ErrorMessage property, which is cleared
 * before each format check.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class OrganizationViewModel : ErrorMessageViewModel
    {
        /// <summary>
        /// Each dot-separated label must start with a lowercase letter or digit and be followed by
        /// at least one more letter, digit or hyphen, so every label has at least two characters.
        /// "acme" matches, while "a", "-acme" and the empty label from "acme..x" do not; input is
        /// lower-cased before matching.
        /// </summary>
        private const string DomainRegex = "^[a-z0-9][a-z0-9-]+$";
        private readonly IBrowserService _browserService;

        private readonly ILoggerService _loggerService;
        private readonly INavigationService _navigationService;
        private readonly IPerformanceCounterService _performanceCounterService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;

        private string _organization;

        public OrganizationViewModel(INavigationService navigationService, ILannoliaApiLogicService lannoliaApiLogicService,
            ILoggerService loggerService, IPerformanceCounterService performanceCounterService, IBrowserService browserService,
            NoInternetConnectionViewModel noInternetConnectionViewModel, NetworkSettingsViewModel networkSettingsViewModel,
            LanguageSettingsViewModel languageSettingsViewModel)
        {
            _navigationService = navigationService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _loggerService = loggerService;
            _performanceCounterService = performanceCounterService;
            _browserService = browserService;
            NoInternetConnectionViewModel = noInternetConnectionViewModel;
            NetworkSettingsViewModel = networkSettingsViewModel;
            LanguageSettingsViewModel = languageSettingsViewModel;
            
            WhatsThisCommand = new RelayCommand(WhatsThisCommandExecuted);
            ContinueCommand = new RelayCommand(ContinueCommandExecuted, ContinueCommandCanExecute);
            OpenNetworkSettingsCommand = new RelayCommand(ShowNetworkSettingsExecuted);
            RequestADemoCommand = new RelayCommand(RequestADemo);

            // Both results of the login view arrive here as messages tied to this instance as
            // recipient: the form's close reason and any login exception.
            Messenger.Default.Register<LoginFormAlreadyClosedMessage>(this, LoginFormAlreadyClosedMessageHandler);
            Messenger.Default.Register<SalesforceLoginException>(this, ShowSalesForceLoginError);
        }
        
        public NoInternetConnectionViewModel NoInternetConnectionViewModel { get; }

        public string Organization
        {
            get => _organization;
            set => Set(ref _organization, value);
        }

        /// <summary>
        /// Set by the view to show the browser-version warning; if it is left null, an incompatible
        /// browser only logs and stops Continue.
        /// </summary>
        public Action ShowIEErrorAction { get; set; }

        /// <summary>
        /// Defaults to false, so Continue stops at the first check until the view sets this to
        /// true.
        /// </summary>
        public bool IsIEVersionCompartible { get; set; }

        public ICommand ContinueCommand { get; }
        public ICommand WhatsThisCommand { get; }
        public ICommand RequestADemoCommand { get; }
        public ICommand OpenNetworkSettingsCommand { get; }

        public NetworkSettingsViewModel NetworkSettingsViewModel { get; set; }
        public LanguageSettingsViewModel LanguageSettingsViewModel { get; set; }

        /// <summary>
        /// Maps the form's close reason to the next screen or error. Cancel shows the not-logged-in
        /// error, and no connection opens the offline view by message. Any other reason opens the
        /// main view for the Id of the last inspector wrapper entry when a session is logged in.
        /// </summary>
        public void LoginFormAlreadyClosedMessageHandler(LoginFormAlreadyClosedMessage arg)
        {
            switch (arg.CloseReason)
            {
                case CloseLoginFormReason.CancelLogin:
                    ErrorMessage = new UserNotLoggedInErrorMessage();
                    break;
                case CloseLoginFormReason.NoInternetConnection:
                    ShowNoInternetConnectionView();
                    break;
                default:
                    if (_lannoliaApiLogicService.IsLoggedIn)
                    {
                        _navigationService.OpenMainView(Globals.ThisAddIn.InspectorWrappers.LastOrDefault().Value.Id, false);
                        return;
                    }

                    // Checked only when not logged in and before the generic error, so a missing
                    // email-sharing feature shows the license error instead.
                    if (!_lannoliaApiLogicService.HasPluginEmailSharingFeature)
                    {
                        ErrorMessage = new NoEmailSharingLicenseErrorMessage();
                        return;
                    }

                    ErrorMessage = new UserNotLoggedInErrorMessage();
                    break;
            }
        }

        private bool ContinueCommandCanExecute()
        {
            return !string.IsNullOrWhiteSpace(Organization);
        }

        /// <summary>
        /// Runs as async void because it is a command handler, so exceptions from awaited calls are
        /// not returned to any caller. Each failed check returns before the service's organization
        /// is changed.
        /// </summary>
        private async void ContinueCommandExecuted()
        {
            if (!IsIEVersionCompartible)
            {
                _loggerService.Log("IE/v3 version is lower that 11", LogLevel.Info);
                ShowIEErrorAction?.Invoke();
                return;
            }

            if (!await _lannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync())
            {
                ShowNoInternetConnectionView();
                return;
            }

            // A timing left over from an earlier Continue attempt is removed, so StartEvent begins
            // a fresh measurement for this attempt.
            if (_performanceCounterService.IsEventDefined("Show login page"))
            {
                _performanceCounterService.RemoveEvent("Show login page");
            }

            _performanceCounterService.StartEvent("Show login page");

            // Clears an error from a previous attempt so it does not stay visible while this one
            // validates.
            ErrorMessage = null;

            // Example: " Acme.Staging " becomes "acme.staging", which splits into ["acme",
            // "staging"]; both labels must match DomainRegex.
            var trimmedOrganization = Organization.Trim().ToLower();
            var subdomains = trimmedOrganization.Split('.');
            var isOrganizationValid = !subdomains.Any(subdomain => !Regex.IsMatch(subdomain, DomainRegex));

            if (!isOrganizationValid)
            {
                ErrorMessage = new ErrorMessage(Resources.OrganizationNameIsNotRecognized);
                return;
            }

            // The server check receives the split labels, not the joined string.
            var exists = await _lannoliaApiLogicService.ValidateOrganization(subdomains);

            if (!exists)
            {
                ErrorMessage = new ErrorMessage(string.Format(Resources.PleaseEnterAValidOrganizationName, Environment.NewLine));
                return;
            }

            // Returns true when the WebView2 runtime is missing and a warning was shown, and the
            // organization is then not stored.
            if (WebBrowserHelper.ShowWarningIfWebView2RuntimeNotInstalled())
            {
                return;
            }

            // The service gets the normalized name and its environment before the login view
            // opens. A name that failed any earlier check never reaches the service.
            _lannoliaApiLogicService.Organization = trimmedOrganization;
            _lannoliaApiLogicService.SetEnvironment();

            // Opens the login view for the normalized name inside the logger's RunAndTrackDuration
            // wrapper.
            _loggerService.RunAndTrackDuration(() => { _navigationService.OpenLoginView(trimmedOrganization, string.Empty, false);}, null);
        }

        private void WhatsThisCommandExecuted()
        {
            _browserService.OpenBrowser("https://help.lannolia.com/hc/en-us/articles/211958749-Log-in-to-Lannolia");
        }

        private void RequestADemo()
        {
            _browserService.OpenBrowser("https://www.lannolia.com/request-a-demo/?utm_source=lannolia-outlook&utm_medium=app");
        }

        /// <summary>
        /// Used by both Continue's connectivity check and the NoInternetConnection close reason;
        /// the offline view opens through a message.
        /// </summary>
        private void ShowNoInternetConnectionView()
        {
            Messenger.Default.Send(new OpenNoInternetConnectionView());
        }

        private void ShowSalesForceLoginError(SalesforceLoginException loginStatusException)
        {
            ErrorMessage = new ErrorMessage(loginStatusException.Message);
        }

        private void ShowNetworkSettingsExecuted()
        {
            Messenger.Default.Send(new OpenNetworkSettingsPopup());
        }
    }
}
