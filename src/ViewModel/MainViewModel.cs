/*
 * Runs the add-in's main pane. It wires the injected services and child view models together,
 * loads the user, organization and tab data when initialized, and turns selected assets into a
 * saved showcase plus links in the open mail. Initialize has to run first: it fetches the
 * organization model, registers messenger handlers under ScopeId and loads themes, and the insert
 * button stays disabled until the themes are loaded. Selection changes arrive from the selection
 * tracking service and from messenger messages. The insert command then runs through
 * DoInsertClickAsync, AttachItems and UpdateShowcase, which save the showcase remotely before
 * writing links into the mail body.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.Crm;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;
using Lannolia.OutlookDesktopAddIn.WpfControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    /// <summary>
    /// Inherits ErrorMessage from ErrorMessageViewModel. Several failure paths set it to show a
    /// message instead of throwing.
    /// </summary>
    public class MainViewModel : ErrorMessageViewModel
    {
        private readonly IAssemblyVersionService _assemblyVersionService;
        private readonly ILoggerService _loggerService;
        private readonly IMailInteractionService _mailInteractionService;
        private readonly IPerformanceCounterService _performanceCounterService;
        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private readonly ISelectionTrackingService _selectionTrackingService;
        /// <summary>
        /// Captured once in the constructor. SwitchToTabProcessing indexes it directly with a
        /// message's tab index, so its order must match the tab indices carried in
        /// TabProcessingMessage.
        /// </summary>
        private readonly ReadOnlyCollection<IBaseTabViewModel> _tabsList;
        private readonly ITelemetryService _telemetryService;
        private readonly IBrowserService _browserService;
        private readonly ILannoliaDataRepository _lannoliaDataRepository;
        /// <summary>
        /// Cleanup cancels this source and then replaces it. Code holding the old Token sees the
        /// cancellation, while later calls to Initialize get an uncancelled token.
        /// </summary>
        public CancellationTokenSource TokenSource { get; set; }

        private string _insertButtonText;
        /// <summary>
        /// Set in Initialize's finally block even when initialization failed. SwitchToTabProcessing
        /// refreshes a tab only once this is true.
        /// </summary>
        private bool _isInitialized;
        private bool _isInserting;
        private bool _isPluginEnabled = true;
        private bool _isSpinnerVisible;
        /// <summary>
        /// Fetched in DoInitialize. AttachItems fetches it itself when it is still null at insert
        /// time.
        /// </summary>
        private OrganizationModel _organizationModel;
        private PrivacyPolicyPopup _privacyPolicyPopup;
        /// <summary>
        /// Set only at the end of a DoInitialize that got past the user, consent and tab steps.
        /// Until then IsInsertButtonEnabled stays false.
        /// </summary>
        private bool _themesAreLoaded;
        private bool _allowDownloads;

        /// <summary>
        /// Parameterless constructor for the designer. It builds child view models only when
        /// IsInDesignMode and leaves every service field null, so runtime code must use the other
        /// constructor.
        /// </summary>
        public MainViewModel()
        {
            if (IsInDesignMode)
            {
                CrmViewModel = new CrmViewModel();
                TabsControlViewModel = new TabsControlViewModel();
                CrmViewModel.CrmPopupViewModel.IsCrmPopupVisible = false;
            }
        }

        /// <summary>
        /// Runtime constructor. It stores the dependencies, subscribes to selection and
        /// connectivity events, creates the commands and sets the initial button text and token
        /// source.
        /// </summary>
        public MainViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            IMailInteractionService mailInteractionService,
            ISelectionTrackingService selectionTrackingService,
            IDeviceEventTrackingService deviceEventTrackingService,
            ILoggerService loggerService,
            ITelemetryService telemetryService,
            IBrowserService browserService,
            IAssemblyVersionService assemblyVersionService,
            IPerformanceCounterService performanceCounterService,
            NoInternetConnectionViewModel noInternetConnectionViewModel,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ITabsControlViewModel tabsControlViewModel,
            NetworkSettingsViewModel networkSettingsViewModel,
            LanguageSettingsViewModel languageSettingsViewModel,
            IChangeThemeViewModel changeThemeViewModel,
            INewVersionCheckViewModel newVersionCheckViewModel,
            ICheckForUpdatesViewModel checkForUpdatesViewModel,
            IPrivacyPolicyViewModel privacyPolicyViewModel,
            ICrmViewModel crmViewModel,
            IDraftsRepository draftsRepository,
            ILannoliaDataRepository lannoliaDataRepository)
        {
            LannoliaApiLogicService = lannoliaApiLogicService;
            _mailInteractionService = mailInteractionService;
            TabsControlViewModel = tabsControlViewModel;
            CrmViewModel = crmViewModel;
            NoInternetConnectionViewModel = noInternetConnectionViewModel;
            _loggerService = loggerService;
            _telemetryService = telemetryService;
            _performanceCounterService = performanceCounterService;
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            _assemblyVersionService = assemblyVersionService;
            _selectionTrackingService = selectionTrackingService;
            DeviceEventTrackingService = deviceEventTrackingService;
            _browserService = browserService;
            _lannoliaDataRepository = lannoliaDataRepository;
            DraftsRepository = draftsRepository;

            NetworkSettingsViewModel = networkSettingsViewModel;
            LanguageSettingsViewModel = languageSettingsViewModel;
            ChangeThemeViewModel = changeThemeViewModel;
            NewVersionCheckViewModel = newVersionCheckViewModel;
            CheckForUpdatesViewModel = checkForUpdatesViewModel;
            PrivacyPolicyViewModel = privacyPolicyViewModel;

            // Each selection change goes to SelectionChangedEventHandler, which updates the insert
            // button caption and visibility.
            _selectionTrackingService.SelectionChanged += SelectionChangedEventHandler;

            // Taken after TabsControlViewModel is assigned; SwitchToTabProcessing relies on this
            // list staying fixed.
            _tabsList = TabsControlViewModel.GetTabsList();

            TabsControlViewModel.SearchTabViewModel.Filter = new Filter();
            UpdateInsertButtonCommand = new RelayCommand(UpdateInsertButtonCommandExecuted);
            ClickOnLogoIconCommand = new RelayCommand(ClickOnLogoIconCommandExecuted);
            EnterOnSearchIconCommand = new RelayCommand(EnterSearchIconCommandExecuted);
            InsertCommand = new RelayCommand(InsertCommandExecuted);
            NoInternetConnectionViewModel.InternetConnectionStatusChanged += OnInternetConnectionStatusChanged;

            // Connectivity is assumed available up front so IsInsertButtonEnabled is not blocked
            // before any check. Network failures during insert or initialization call
            // CheckNetworkConnectivityAsync to re-evaluate it.
            LannoliaApiLogicService.ApiService.IsNetworkConnectivityAvailable = true;

            InsertButtonText = Resources.InsertItem;
            TokenSource = new CancellationTokenSource();
            CrmViewModel.IsCrmManuallyChecked = false;

            loggerService.Log("Main window opened", LogLevel.Info);
        }

        public ICrmViewModel CrmViewModel { get; set; }

        public ILannoliaApiLogicService LannoliaApiLogicService { get; }
        public IDeviceEventTrackingService DeviceEventTrackingService { get; }
        public IDraftsRepository DraftsRepository { get; }

        /// <summary>
        /// Computed on each read, so a change notice must be raised whenever an input changes, as
        /// DoInitialize, DoInsertClickAsync and OnInternetConnectionStatusChanged do.
        /// </summary>
        public bool IsInsertButtonEnabled
        {
            get
            {
                // All four must hold: no insert running, no collection being chosen, themes loaded
                // and network marked available.
                return !IsInserting && !TabsControlViewModel.CollectionsTabViewModel.IsSelectingCollection && _themesAreLoaded && LannoliaApiLogicService.ApiService.IsNetworkConnectivityAvailable;
            }
        }

        public string InsertButtonText
        {
            get => _insertButtonText;
            set => Set(ref _insertButtonText, value);
        }

        public bool IsInserting
        {
            get => _isInserting;
            set => Set(ref _isInserting, value);
        }

        /// <summary>
        /// True only while at least one node is tracked as selected. Like IsInsertButtonEnabled it
        /// is computed, so SelectionChangedEventHandler and ClearChannelNodesCheckedOnSelectedTab
        /// raise its change notice.
        /// </summary>
        public bool IsInsertButtonVisible
        {
            get { return _selectionTrackingService.SelectionCount > 0; }
        }

        public bool IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            // Unlike the Set-based properties, this setter raises the change notice even when the
            // value does not change.
            set
            {
                _isSpinnerVisible = value;
                RaisePropertyChanged(nameof(IsSpinnerVisible));
            }
        }

        public NetworkSettingsViewModel NetworkSettingsViewModel { get; }

        public LanguageSettingsViewModel LanguageSettingsViewModel { get; }

        public IChangeThemeViewModel ChangeThemeViewModel { get; }

        public INewVersionCheckViewModel NewVersionCheckViewModel { get; }

        public ICheckForUpdatesViewModel CheckForUpdatesViewModel { get; }

        public IPrivacyPolicyViewModel PrivacyPolicyViewModel { get; }

        public ITabsControlViewModel TabsControlViewModel { get; }

        public NoInternetConnectionViewModel NoInternetConnectionViewModel { get; }

        public ICommand UpdateInsertButtonCommand { get; }
        public ICommand ClickOnLogoIconCommand { get; }
        public ICommand EnterOnSearchIconCommand { get; }
        public RelayCommand InsertCommand { get; }
        public bool IsPluginOpened { get; set; }
        public string ScopeId { get; set; }

        public bool AllowDownloads
        {
            get => _allowDownloads;

            // Copies the value onto the active inspector's current showcase, when there is one,
            // before notifying. The next showcase save therefore carries the choice. With no
            // active inspector only the local field changes.
            set
            {
                if (_mailInteractionService?.ActiveWindowInspectorWrapper?.CurrentShowcase != null)
                {
                    _mailInteractionService.ActiveWindowInspectorWrapper.CurrentShowcase.AllowDownloads = value;
                }

                Set(ref _allowDownloads, value);
            }
        }
        public bool IsPluginEnabled
        {
            get => _isPluginEnabled;

            set => Set(ref _isPluginEnabled, value);
        }

        /// <summary>
        /// True only while ExperienceChannelAssetsSelectionChanged is attaching assets; its finally
        /// block resets it.
        /// </summary>
        public bool IsInsertingFromExperiences { get; private set; }

        /// <summary>
        /// Does not propagate failures from DoInitialize. Errors hide the tab spinners, trigger a
        /// connectivity re-check and are logged. The finally block still marks initialization as
        /// finished, so the tabs stop waiting and tab refreshes become possible.
        /// </summary>
        public async Task Initialize(CancellationToken token)
        {
            _loggerService.Log($"Start initializing view model '{GetType().Name}' and its dependencies", LogLevel.Info);
            TabsControlViewModel.IsInitializationFinished = false;
            try
            {
                // Unregisters before registering so that repeated Initialize calls, such as those
                // after the connection returns, leave a single login-error handler instead of
                // stacking duplicates.
                Messenger.Default.Unregister<SalesforceLoginException>(this);
                Messenger.Default.Register<SalesforceLoginException>(this, ShowSalesForceLoginError, false);

                await DoInitialize(token);
            }
            catch (Exception e)
            {
                ToggleSpinnerOnTabs(false);
                await LannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync();
                _loggerService.Log($"Initialization of view model '{GetType().Name}' and its dependencies encountered errors. {e}", LogLevel.Info);
            }
            finally
            {
                TabsControlViewModel.IsInitializationFinished = true;
                _isInitialized = true;
                _loggerService.Log($"Initialization of view model '{GetType().Name}' and its dependencies is finished", LogLevel.Info);
            }
        }

        /// <summary>
        /// Raised after every insert attempt in DoInsertClickAsync that did not end in a
        /// NetworkException. This includes attempts that failed with another exception.
        /// </summary>
        public event EventHandler AssetsInserted;

        public void HandleSearchPopupDisplay()
        {
            string currentVersion = _assemblyVersionService.GetCurrentVersion().ToString();
            if (!Properties.Settings.Default.SearchPopupWasDisplayed && currentVersion == "1.4.0.0")
            {
                _loggerService.Log("Showing search popup for version " + currentVersion, LogLevel.Info);
                TabsControlViewModel.SearchTabViewModel.SearchPopupIsVisible = true;
            }
        }

        /// <summary>
        /// Cancels in-flight work on the old token, then installs a fresh source. The messenger
        /// handlers from DoInitialize are removed with the ScopeId they were registered under, so
        /// ScopeId must not change between Initialize and Cleanup.
        /// </summary>
        public override void Cleanup()
        {
            TokenSource.Cancel();
            TokenSource = new CancellationTokenSource();

            Messenger.Default.Unregister<TabProcessingMessage>(this, ScopeId);
            Messenger.Default.Unregister<ChannelNodesCheckedChangedMessage>(this, ScopeId);
            Messenger.Default.Unregister<SalesforceLoginException>(this);
            TabsControlViewModel.Cleanup();
            CrmViewModel.Cleanup();
            _selectionTrackingService.Reset();
            // Rebuilds the insert button caption from the reset selection, unless an insert is
            // still running.
            UpdateInsertButtonCommandExecuted();
        }

        /// <summary>
        /// Clears both the visible checkboxes and the tracked selection, then makes the insert
        /// command re-query whether it can run.
        /// </summary>
        public void ResetSelection()
        {
            TabsControlViewModel.UncheckAllNodes();
            _selectionTrackingService.Reset();
            InsertCommand.RaiseCanExecuteChanged();
        }

        public void HandleCancelSearchNavigation()
        {
            TabsControlViewModel.HandleCancelSearchNavigation();
        }

        /// <summary>
        /// Requires an active inspector window. Its mail item wrapper is passed on without a null
        /// check.
        /// </summary>
        public async Task ToggleCrmCheckbox(bool isCrmChecked)
        {
            var activeInspectorWrapper = _mailInteractionService.ActiveWindowInspectorWrapper;
            await CrmViewModel.ToggleCrmCheckbox(activeInspectorWrapper.MailItemWrapper, isCrmChecked);
        }

        public void RemoveShowcaseOwner(string showcaseId)
        {
            _lannoliaDataRepository.RemoveShowcaseOwner(showcaseId);
        }

        /// <summary>
        /// Calls itself again when no user model comes back, up to attempts calls in total. With
        /// the default 3, a logged-in session makes calls with 3, 2 and 1, and the call with 1
        /// stops. It stops early if the user is logged out or the token is cancelled. A null user
        /// model does not throw; the method returns with the themes unloaded, so the insert button
        /// stays disabled.
        /// </summary>
        private async Task DoInitialize(CancellationToken token, int attempts = 3)
        {
            // Starts loading CRM data without waiting for it; initialization goes on while it
            // runs.
            InitCrm();

            _loggerService.Log($"Started initialize at {DateTime.Now:O}", LogLevel.Info);

            // Assigning through the property also copies the stored setting onto the active
            // inspector's showcase.
            AllowDownloads = Properties.Settings.Default.AllowDownloads;
            ToggleSpinnerOnTabs(true);
            TabsControlViewModel.ScopeId = ScopeId;
            LannoliaApiLogicService.SetEnvironment();

            var userModel = await LannoliaApiLogicService.GetUserModel();
            await LannoliaApiLogicService.GetSearchAlgorithm();
            if (userModel == null)
            {
                if (LannoliaApiLogicService.IsLoggedIn && !token.IsCancellationRequested && attempts > 1)
                {
                    await DoInitialize(token, attempts - 1);
                }

                return;
            }

            CrmViewModel.CrmEnabled = userModel.UserPermission.CrmEnabled;

            // Records the first plugin use time only once. Later initializations keep the earlier
            // value because HasValue is already true.
            if (DeviceEventTrackingService.DeviceEventTrackModel != null && !DeviceEventTrackingService.DeviceEventTrackModel.StartUtcTimeUsedPlugin.HasValue)
            {
                DeviceEventTrackingService.DeviceEventTrackModel.StartUtcTimeUsedPlugin = DateTime.UtcNow;
            }

            _organizationModel = await LannoliaApiLogicService.GetOrganizationModelAsync();

            TabsControlViewModel.HandlePersonalContent(_organizationModel.PersonalContentEnabled);

            TabsControlViewModel.SearchTabViewModel.SetListOfAvailableFileTypes(_organizationModel);
            TabsControlViewModel.SearchTabViewModel.ContentTagCategoriesEnabled = _organizationModel.ContentTagCategoriesEnabled;
            TabsControlViewModel.SearchTabViewModel.SearchV3Enabled = _organizationModel.SearchV3Enabled;
            LannoliaFileExtensionHelper.UnsupportedFileExtensions.Remove("lannoliapage");

            // If consent is refused, the user is logged out and initialization ends before any tab
            // loads.
            var shouldShutDown = await UserDidNotApprovePrivacyPolicy(userModel);
            if (shouldShutDown)
            {
                LannoliaApiLogicService.LogOut();
                return;
            }

            // The channel tab starts first because the uploads tab starts only after it finishes,
            // through ContinueWith and Unwrap. The other tabs load in parallel through
            // TabsControlViewModel.DoInitialize.
            var initChannelsTabTask = _loggerService.RunAndTrackDurationAsync(TabsControlViewModel.ChannelTabViewModel.Initialize, token, string.Format(Resources.InitTabForFirstTime, Resources.Channel));
            _loggerService.Log("Loading tabs", LogLevel.Info);
            await Task.WhenAll(initChannelsTabTask.ContinueWith(t => TabsControlViewModel.GetUploadsInitializeTabTask(token), token).Unwrap(),
                TabsControlViewModel.DoInitialize(token, _organizationModel));

            // The continuation runs whether or not the channel task faulted, and WhenAll does not
            // include the channel task itself. This await is what rethrows a channel-tab failure.
            await initChannelsTabTask;
            _loggerService.Log("Tabs loaded", LogLevel.Info);

            token.ThrowIfCancellationRequested();

            TabsControlViewModel.ChannelTabViewModel.ExperienceChannelViewer.ApiKey = userModel.ApiKey;
            // Removes the handler before adding it so that repeated initializations attach it only
            // once.
            TabsControlViewModel.ChannelTabViewModel.ExperienceChannelViewer.AssetsSelectionChanged -= ExperienceChannelAssetsSelectionChanged;
            TabsControlViewModel.ChannelTabViewModel.ExperienceChannelViewer.AssetsSelectionChanged += ExperienceChannelAssetsSelectionChanged;

            DraftsRepository.CurrentDraft.PluginWasOpened = true;

            // Both handlers are registered under ScopeId, so only messages sent with this scope
            // token reach this instance; Cleanup unregisters them with the same token.
            Messenger.Default.Register<ChannelNodesCheckedChangedMessage>(this, ScopeId, arg => UpdateInsertButtonCommandExecuted());
            Messenger.Default.Register<TabProcessingMessage>(this, ScopeId, SwitchToTabProcessing);

            token.ThrowIfCancellationRequested();

            // Clears any error left by an earlier failed attempt now that loading has succeeded.
            ErrorMessage = null;

            // Telemetry is configured once with the first user model that gets this far.
            if (!_telemetryService.IsConfigured)
            {
                _telemetryService.Configure(LannoliaApiLogicService.OrganizationId, userModel);
            }

            LogPermissions(userModel);

            ChangeThemeViewModel.Token = token;

            // Checks the view model's own TokenSource, which Cleanup cancels, in addition to the
            // token passed in.
            TokenSource.Token.ThrowIfCancellationRequested();
            // The version check and theme loading run in parallel; both must finish before the
            // insert button can be enabled.
            await Task.WhenAll(NewVersionCheckViewModel.Initialize(), ChangeThemeViewModel.InitializeThemes());

            _themesAreLoaded = true;
            // This is the first point at which IsInsertButtonEnabled can become true, so its
            // change notice is raised here.
            RaisePropertyChanged(() => IsInsertButtonEnabled);

            TokenSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Loads CRM data for the current draft. When the CRM panel is visible and manual
        /// application is off, it checks the active mail's recipients against CRM; with no active
        /// inspector that check is skipped.
        /// </summary>
        private async void InitCrm()
        {
            await CrmViewModel.GetCrmData(DraftsRepository.CurrentDraft);
            if (CrmViewModel.IsCrmPanelVisible && !CrmViewModel.CrmPopupViewModel.ApplyManually)
            {
                _mailInteractionService.ActiveWindowInspectorWrapper?.MailItemWrapper.CheckRecipientsForCrm(true);
            }
        }

        /// <summary>
        /// Reads _organizationModel, so it runs only after DoInitialize has fetched it.
        /// Resources.Not is inserted into the message when personal content is disabled, and an
        /// empty string when it is enabled.
        /// </summary>
        private void LogPermissions(UserModel userModel)
        {
            var personalContentIsAllowed = string.Format(Resources.PersonalContentIsAllowed, _organizationModel.PersonalContentEnabled ? string.Empty : Resources.Not);
            _loggerService.Log($"Current user information. UserId - {userModel.UserId} - {personalContentIsAllowed}", LogLevel.Info);
            _loggerService.Log($"Organization id: {_organizationModel.Id}", LogLevel.Info);
        }

        /// <summary>
        /// Handles selections made inside the experience channel viewer. It converts asset ids into
        /// channel node view models and attaches them at once, bypassing the selection tracking
        /// service and IsInserting. Because this is an async void handler, failures are logged here
        /// rather than propagated.
        /// </summary>
        public async void ExperienceChannelAssetsSelectionChanged(object sender, AssetsSelectionChangedArgs e)
        {
            IsInsertingFromExperiences = true;
            try
            {
                var channelNodes = (await LannoliaApiLogicService.CreateChannelNodesFromAssetIds(e.AssetIds))
                    .Select(s => _channelNodeItemViewModelFactory.Create(s)).ToList();

                await AttachItems(channelNodes);
            }
            catch (Exception exception)
            {
                _loggerService.Log("Could not insert assets from experience channel", LogLevel.Info);
                _loggerService.Log(exception, LogLevel.Error);
            }
            finally
            {
                IsInsertingFromExperiences = false;
            }
        }

        /// <summary>
        /// Returns true only when consent is required, no bypass variable is set, and the user
        /// picks Disagree in the modal dialog. Any other answer sends consent to the server and
        /// returns false.
        /// </summary>
        private async Task<bool> UserDidNotApprovePrivacyPolicy(UserModel userModel)
        {
            if (!userModel.ConsentRequired)
            {
                return false;
            }

            // Only the variable's presence is checked, at either process or machine level; any
            // value skips the dialog.
            if (Environment.GetEnvironmentVariable("LANNOLIA_OUTLOOK_GDPR_DISABLED") != null ||
                Environment.GetEnvironmentVariable("LANNOLIA_OUTLOOK_GDPR_DISABLED", EnvironmentVariableTarget.Machine) != null)
            {
                return false;
            }

            // If consent was given before, the update text is appended after a space in the title.
            PrivacyPolicyViewModel.PrivacyPolicyTitle = userModel.ConsentGivenAt != null
                ? string.Format(Resources.PrivacyPolicy + " " + Resources.Update)
                : Resources.PrivacyPolicy;

            // ShowDialog blocks until the popup closes, so UserConsent is read only after the user
            // has answered.
            ShowPrivacyPolicyDialog();

            if (PrivacyPolicyViewModel.UserConsent == Infrastructure.Enums.UserConsent.Disagree)
            {
                return true;
            }

            await LannoliaApiLogicService.GiveConsentForPrivateData();

            return false;
        }

        private void ShowPrivacyPolicyDialog()
        {
            // Relies on _organizationModel, which DoInitialize fetches before the consent step.
            PrivacyPolicyViewModel.PrivacyPolicyUrl = _organizationModel.PrivacyPolicyUrl;

            _privacyPolicyPopup = new PrivacyPolicyPopup
            {
                DataContext = PrivacyPolicyViewModel,
                Topmost = false
            };

            _privacyPolicyPopup.ShowDialog();
        }

        private void ToggleSpinnerOnTabs(bool isVisible)
        {
            TabsControlViewModel.ChannelTabViewModel.IsSpinnerVisible = isVisible;
            TabsControlViewModel.UploadTabViewModel.IsSpinnerVisible = isVisible;
            TabsControlViewModel.CollectionsTabViewModel.IsSpinnerVisible = isVisible;
            TabsControlViewModel.RecentTabViewModel.IsSpinnerVisible = isVisible;
            // The search tab has no general spinner here, so only its tag spinner is switched.
            TabsControlViewModel.SearchTabViewModel.IsSpinnerVisibleInTags = isVisible;
        }

        /// <summary>
        /// Does nothing while an insert runs, so the Inserting caption is not overwritten. Property
        /// updates are marshalled to the UI dispatcher, and any exception is swallowed, inside the
        /// dispatcher call or outside it.
        /// </summary>
        private void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (IsInserting)
                {
                    return;
                }

                DispatcherHelper.UIDispatcher.Invoke(() =>
                {
                    try
                    {
                        // The caption is built from the count carried in the event arguments, not
                        // re-read from the tracking service.
                        InsertButtonText = e.SelectionCount.GetInsertButtonName();
                        RaisePropertyChanged(() => IsInsertButtonVisible);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Skipped while inserting so the Inserting caption stays. Otherwise it asks WPF to
        /// re-query CanExecute for all commands and rebuilds the caption from the tracked selection
        /// count.
        /// </summary>
        private void UpdateInsertButtonCommandExecuted()
        {
            if (IsInserting)
            {
                return;
            }

            CommandManager.InvalidateRequerySuggested();
            var numberSelected = _selectionTrackingService.SelectionCount;
            InsertButtonText = numberSelected.GetInsertButtonName();
        }

        /// <summary>
        /// Wraps the insert in duration tracking; as an async void command handler, it is not
        /// awaited by the caller.
        /// </summary>
        private async void InsertCommandExecuted()
        {
            await _loggerService.RunAndTrackDurationAsync(DoInsertClickAsync, "Inserting selected items into the letter");
        }

        /// <summary>
        /// Does nothing when connectivity is marked unavailable. A NetworkException ends the insert
        /// early after re-checking connectivity and keeps the selection for a retry. Any other
        /// exception sets an error message and then falls through to the normal cleanup, which
        /// clears the selection and raises AssetsInserted.
        /// </summary>
        private async Task DoInsertClickAsync()
        {
            if (!LannoliaApiLogicService.ApiService.IsNetworkConnectivityAvailable)
            {
                return;
            }

            IsInserting = true;
            InsertButtonText = Resources.Inserting;

            _performanceCounterService.StartEvent("Insert an asset");

            try
            {
                await AttachItems(_selectionTrackingService.GetSelectedNodes());
            }
            catch (NetworkException networkException)
            {
                _loggerService.Log(networkException, LogLevel.Error);
                _telemetryService.Notify(networkException);
                await LannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync();
                IsInserting = false;
                UpdateInsertButtonCommand.Execute(null);
                RaisePropertyChanged(() => IsInsertButtonEnabled);
                return;
            }
            catch (Exception exception)
            {
                _loggerService.Log("Error during attaching lannolia links", LogLevel.Error);
                _loggerService.Log(exception, LogLevel.Error);
                _telemetryService.Notify(exception);

                // Shows the numeric status when the exception data carries one: a value of "404"
                // or "NotFound" both show 404. If parsing fails, statusCode stays 0 and 0 is
                // shown.
                if (exception.Data.Contains("statusCode"))
                {
                    Enum.TryParse(exception.Data["statusCode"].ToString(), out HttpStatusCode statusCode);
                    ErrorMessage = new Infrastructure.Errors.ErrorMessage(string.Format(Resources.ShowcaseUpdateError, (int)statusCode));
                }
                else
                {
                    ErrorMessage = new Infrastructure.Errors.ErrorMessage(Resources.ShowcaseUpdateError);
                }
            }

            _performanceCounterService.StopEvent("Insert an asset");
            _performanceCounterService.LogEvent("Insert an asset");

            _selectionTrackingService.Reset();
            AssetsInserted?.Invoke(this, EventArgs.Empty);
            UpdateInsertButtonCommand.Execute(null);

            // Re-syncs the checkboxes on the visible tab with the cleared selection; user
            // collections keep their state.
            ClearChannelNodesCheckedOnSelectedTab();

            TabsControlViewModel.ChannelTabViewModel.ErrorMessage = null;
            TabsControlViewModel.UploadTabViewModel.ErrorMessage = null;

            IsInserting = false;
            RaisePropertyChanged(() => IsInsertButtonEnabled);
        }

        /// <summary>
        /// Refuses to insert when the current showcase is recorded as owned by another user and
        /// sets an error instead. Otherwise it saves the showcase first, keeps only the nodes the
        /// saved showcase contains, records the current user as owner, and writes the links between
        /// StartEditing and EndEditing. The inspector is expected to have a current showcase.
        /// </summary>
        private async Task AttachItems(List<ChannelNodeItemViewModel> selectedAssets)
        {
            var inspectorWrapper = _mailInteractionService.ActiveWindowInspectorWrapper;
            if (inspectorWrapper == null)
            {
                _loggerService.Log("Inspector wrapper is null, insert cannot continue", LogLevel.Info);
                return;
            }

            var showcaseOwners = _lannoliaDataRepository.GetShowcaseOwners();
            // Ownership is checked only for showcases that already have an id.
            if (inspectorWrapper.CurrentShowcase.Id.IsNotNullOrEmpty())
            {
                var showcaseOwner = showcaseOwners.FirstOrDefault(i => i.ShowcaseId == inspectorWrapper.CurrentShowcase.Id);

                if (showcaseOwner != null && showcaseOwner.OwnerId != SessionRepository.CurrentSession.UserId)
                {
                    ErrorMessage = new Infrastructure.Errors.ErrorMessage(Resources.DifferentAccountsInsertError);
                    return;
                }
            }

            // UpdateShowcase rethrows on failure, so nothing below runs and the mail body is left
            // unchanged.
            var showcaseModel = await UpdateShowcase(inspectorWrapper, selectedAssets);
            // Filtering by LinkId against the saved showcase is repeated here because
            // UpdateShowcase reassigns only its own parameter. For example, three selected nodes
            // with one rejected by AddAssets leave two links.
            selectedAssets = selectedAssets.Where(n => showcaseModel.ShowcaseAssetModels.Any(s => s.LinkId == n.LinkId)).ToList();

            _lannoliaDataRepository.SaveShowcaseOwner(new ShowcaseOwner
            {
                OwnerId = SessionRepository.CurrentSession.UserId,
                ShowcaseId = showcaseModel.Id
            });

            _mailInteractionService.StartEditing();

            // With no nodes left, only the privacy link, if enabled, is added.
            if (selectedAssets.Count > 0)
            {
                var names = string.Join(",", selectedAssets.Select(x => x.ChannelNodeTitle));
                _loggerService.Log($"Adding {selectedAssets.Count} asset(s) and collection(s): {names}", LogLevel.Info);

                AddAssetsAndCollectionsToMailBody(selectedAssets, showcaseModel);

                _loggerService.Log($"Assets and collections were added", LogLevel.Info);
            }

            // If the user opens the plugin via CRM, organizationModel may already be stored in memory, otherwise it would be null.
            if (_organizationModel == null)
            {
                _organizationModel = await LannoliaApiLogicService.GetOrganizationModelAsync();
            }

            if (_organizationModel.ShowPrivacyLink)
            {
                _mailInteractionService.AddPrivacyPolicyLinkToMailBody(_organizationModel);
            }

            _mailInteractionService.EndEditing();
            DeviceEventTrackingService.DeviceEventTrackModel.EndUtcTimeUsedPlugin = DateTime.UtcNow;
        }

        /// <summary>
        /// Changes the inspector's current showcase in place: subject and title from the mail
        /// subject, the selected theme and the new assets. It then saves the showcase. The clone
        /// taken first is put back on the inspector if anything fails, and the exception is
        /// rethrown.
        /// </summary>
        private async Task<ShowcaseModel> UpdateShowcase(MailItemInspectorWrapper inspectorWrapper, List<ChannelNodeItemViewModel> nodes)
        {
            var currentShowcase = inspectorWrapper.CurrentShowcase;
            var temporaryShowcase = currentShowcase.Clone();
            try
            {
                var mailItem = inspectorWrapper.MailItem;
                currentShowcase.Subject = mailItem?.Subject;
                currentShowcase.Title = mailItem?.Subject;
                currentShowcase.ThemeId = ChangeThemeViewModel.SelectedTheme?.Theme.Id;

                AddAssetsToShowcase(currentShowcase, ref nodes);

                currentShowcase.UpdateCurrentShowcaseTask = UpdateShowcaseAsync(currentShowcase);

                await currentShowcase.UpdateCurrentShowcaseTask;

                return currentShowcase;
            }
            catch (Exception e)
            {
                _loggerService.Log("Showcase update failed '" + e.Message + "'", e, LogLevel.Fatal);
                inspectorWrapper.CurrentShowcase = temporaryShowcase;
                throw;
            }
        }

        /// <summary>
        /// Yields true after a successful save. A failed save faults the task instead of returning
        /// false.
        /// </summary>
        private async Task<bool> UpdateShowcaseAsync(ShowcaseModel showcaseModel)
        {
            await LannoliaApiLogicService.UpdateShowcaseAsync(showcaseModel);

            return true;
        }

        /// <summary>
        /// AddAssets returns a text describing skipped items; when it is not empty, it is shown in
        /// a blocking message box. The caller's list is replaced through ref with only the nodes
        /// whose LinkId made it into the showcase.
        /// </summary>
        private void AddAssetsToShowcase(ShowcaseModel showcaseModel, ref List<ChannelNodeItemViewModel> selectedNodes)
        {
            var additionInfo = showcaseModel.AddAssets(selectedNodes, TabsControlViewModel.CollectionsTabViewModel.CollectionModels);

            if (additionInfo.IsNotNullOrEmpty())
            {
                MessageBox.Show(additionInfo, Resources.SomeItemsWillNotBeIncluded);
            }

            selectedNodes = selectedNodes.Where(n => showcaseModel.ShowcaseAssetModels.Any(s => s.LinkId == n.LinkId)).ToList();

            var nodesAsString = string.Join(",", selectedNodes.Select(x => "'" + x.ChannelNode.Title + " (" + x.ChannelNode.AssetId + ")'"));
            _loggerService.Log("Attach assets(s) " + nodesAsString + " to showcase with id: " + showcaseModel.Id, LogLevel.Info);
        }

        private void AddAssetsAndCollectionsToMailBody(IEnumerable<ChannelNodeItemViewModel> selectedNodes, ShowcaseModel showcaseModel)
        {
            // Links are appended in the order of the given nodes.
            foreach (var channelNodeViewModel in selectedNodes)
            {
                AddNodeToShowcase(showcaseModel, channelNodeViewModel);
            }
        }

        private void AddNodeToShowcase(ShowcaseModel showcaseModel, ChannelNodeItemViewModel channelNodeViewModel)
        {
            var assetLink = GetAssetLink(showcaseModel, channelNodeViewModel);
            // linkId is appended with a leading ampersand, so the link from GetAssetLink is
            // expected to already carry a query string.
            assetLink += "&linkId=" + channelNodeViewModel.LinkId;

            _mailInteractionService.AddLannoliaLinkToMailBody(new LannoliaLink
            {
                Url = assetLink,
                Title = CreateMailLinkTitle(channelNodeViewModel)
            });
        }

        private static string CreateMailLinkTitle(ChannelNodeItemViewModel channelNodeViewModel)
        {
            // Adds the page range information to the node title, then strips the separator token
            // from the result.
            return channelNodeViewModel.ChannelNodeTitle
                .ToTitleWithPageRange(channelNodeViewModel.ChannelNode.HasLockedPages, channelNodeViewModel.ChannelNode.RangeStart, channelNodeViewModel.ChannelNode.RangeEnd, channelNodeViewModel.ChannelNode.Page.GetValueOrDefault())
                .Replace(";#sprtr#;", string.Empty);
        }

        private string GetAssetLink(ShowcaseModel showcaseModel, ChannelNodeItemViewModel channelNodeViewModel)
        {
            string assetLink;
            // User collections are linked through the collection model whose Id equals the node's
            // NodeId. If none matches, FirstOrDefault passes null to GetLinkForCollection.
            if (channelNodeViewModel.ChannelNode.IsUserCollection)
            {
                assetLink = _mailInteractionService.GetLinkForCollection(showcaseModel, TabsControlViewModel
                    .CollectionsTabViewModel.CollectionModels
                    .FirstOrDefault(x => x.Id == channelNodeViewModel.ChannelNode.NodeId));
            }
            else
            {
                assetLink = _mailInteractionService.GetLinkForAsset(showcaseModel, channelNodeViewModel.Convert());
            }

            return assetLink;
        }

        /// <summary>
        /// isNetworkGone is true when the connection was lost. On reconnect it runs the full
        /// Initialize with the current TokenSource token and refreshes the collections and channels
        /// tabs' current paths. On loss it only hides spinners. Exceptions are logged because this
        /// async void handler cannot propagate them.
        /// </summary>
        private async void OnInternetConnectionStatusChanged(object sender, bool isNetworkGone)
        {
            InsertCommand.RaiseCanExecuteChanged();
            try
            {
                if (!isNetworkGone)
                {
                    RaisePropertyChanged(() => IsInsertButtonEnabled);
                    await Initialize(TokenSource.Token);
                    await TabsControlViewModel.CollectionsTabViewModel.RefreshCurrentPath();
                    await TabsControlViewModel.ChannelTabViewModel.RefreshCurrentPath();
                    return;
                }

                TabsControlViewModel.SearchTabViewModel.IsSpinnerVisibleInTags = false;
                IsSpinnerVisible = false;
            }
            catch (Exception exception)
            {
                _loggerService.Log("Error while connection status is changed to " + isNetworkGone, LogLevel.Info);
                _loggerService.Log(exception, LogLevel.Error);
            }
        }

        /// <summary>
        /// Sets each non-collection node's check state from the tracked selection, so nodes still
        /// selected stay checked. User collection nodes are left as they are.
        /// </summary>
        private void ClearChannelNodesCheckedOnSelectedTab()
        {
            foreach (var node in TabsControlViewModel.ChannelNodesOnSelectedTab)
            {
                if (!node.ChannelNode.IsUserCollection)
                {
                    node.IsChecked = _selectionTrackingService.IsSelected(node);
                }
            }

            InsertCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(() => IsInsertButtonVisible);
        }

        /// <summary>
        /// Runs when a tab switch is announced through the messenger. It re-syncs checkboxes and
        /// the caption, then clears errors or failed uploads for the tab being entered.
        /// </summary>
        private void SwitchToTabProcessing(TabProcessingMessage message)
        {
            _loggerService.Log("Switch to " + message.TabIndex.ConvertToTabName() + " tab", LogLevel.Info);
            ClearChannelNodesCheckedOnSelectedTab();
            UpdateInsertButtonCommandExecuted();
            switch (message.TabIndex)
            {
                case (int)LannoliaTab.Channels:
                    TabsControlViewModel.ChannelTabViewModel.ErrorMessage = null;
                    break;
                case (int)LannoliaTab.Uploads:
                    TabsControlViewModel.UploadTabViewModel.ClearFailedChannelNodes();
                    TabsControlViewModel.UploadTabViewModel.ErrorMessage = null;
                    break;
            }

            // TabIndex must be within _tabsList; an index outside it throws.
            var baseTabViewModel = _tabsList[message.TabIndex];

            // Refreshes in the background without awaiting, but only after Initialize has finished
            // at least once. Otherwise it just invalidates the tab.
            if (baseTabViewModel.IsRefreshRequired() && _isInitialized)
            {
                _loggerService.FireForgetAndTrackDurationAsync(baseTabViewModel.RefreshAsync, $"Refreshing tab {baseTabViewModel.GetType().Name}");
            }
            else
            {
                baseTabViewModel.Invalidate();
            }
        }

        private void ShowSalesForceLoginError(SalesforceLoginException loginStatusException)
        {
            ErrorMessage = new Infrastructure.Errors.ErrorMessage(loginStatusException.Message);
        }

        private void EnterSearchIconCommandExecuted()
        {
            TabsControlViewModel.SearchTabViewModel.IsBackButtonVisible = true;
        }

        private void ClickOnLogoIconCommandExecuted()
        {
            // Opens the organization's content page, built from the organization name, in the
            // browser.
            _browserService.OpenBrowser($"https://{LannoliaApiLogicService.Organization}.lannolia.biz/content");
        }
    }
}
