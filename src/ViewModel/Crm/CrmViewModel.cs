/*
 * Coordinates CRM logging for a mail being composed. It loads the CRM instance and its ruleset
 * through the service wrapper, decides whether the CRM checkbox is checked, and drives two child
 * view models, one for persons and one for related objects, that hold the selectable CRM objects.
 * GetCrmData is the entry point: it loads the instance, restores draft selections or sets
 * placeholder text, initializes the popups, subscribes to token-expiry events and sets the
 * checkbox state. The children raise ApplyRules after an apply, and the handlers here pass
 * suggestions from the persons side to the related-objects side. Token expiry from either child
 * goes to RefreshTokenIfExpired, which repeats initialization when a refresh succeeds.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public class CrmViewModel : ErrorMessageViewModel, ICrmViewModel
    {
        private readonly ITelemetryService _telemetryService;
        private readonly ILoggerService _loggerService;
        private readonly ICrmServiceWrapper _crmServiceWrapper;
        private readonly ICrmAuthenticator _crmAuthenticator;
        private readonly IDraftsRepository _draftsRepository;
        /// <summary>
        /// Resource LogToCrm formatted with "CRM"; used as the checkbox label whenever the checkbox
        /// ends up unchecked.
        /// </summary>
        private readonly string _defaultCrmLabel;

        #region Private fields

        private bool _isCrmChecked;
        private bool _personObjectsEnabled;
        private bool _relatedObjectsEnabled;
        private bool _isCrmPanelVisible;
        private CrmInstance _currentCrmInstance;
        private CrmObjectsBaseViewModel _crmPopupViewModel;
        private bool _isLoadingData;
        /// <summary>
        /// Thrown by RefreshTokenIfExpired and matched by message text in the persons ApplyRules
        /// handler to recognise a failed refresh.
        /// </summary>
        private const string InvalidTokenError = "Crm token refresh failed. Relogin required.";
        private string _crmLabel;
        private bool _crmEnabled;
        private string _personObjectsColumnWidth;
        private bool _isLoggedIn;

        #endregion

        /// <summary>
        /// Leaves the services and child view models null, so only the plain properties are usable
        /// on an instance built this way.
        /// </summary>
        public CrmViewModel()
        {
        }

        public CrmViewModel(ICrmPersonsViewModel crmPersonsViewModel,
            ITelemetryService telemetryService,
            ILoggerService loggerService,
            ICrmRelatedObjectsViewModel crmRelatedObjectsViewModel,
            ICrmServiceWrapper crmServiceWrapper, 
            ICrmAuthenticator crmAuthenticator,
            IDraftsRepository draftsRepository)
        {
            CrmRelatedObjectsViewModel = crmRelatedObjectsViewModel;
            _telemetryService = telemetryService;
            _loggerService = loggerService;
            _crmServiceWrapper = crmServiceWrapper;
            _crmAuthenticator = crmAuthenticator;
            _draftsRepository = draftsRepository;
            CrmPersonsViewModel = crmPersonsViewModel;
            // PersonObjectsEnabled still holds its default false here, so the popup starts as the
            // related-objects view; InitializePopups recomputes it once the ruleset is loaded.
            CrmPopupViewModel = PersonObjectsEnabled ? CrmPersonsViewModel as CrmObjectsBaseViewModel : CrmRelatedObjectsViewModel as CrmObjectsBaseViewModel;

            ChangeCrmPanelVisibilityCommand = new RelayCommand(ChangeCrmPanelVisibility);

            // These ApplyRules subscriptions are made once here and are not removed by Cleanup,
            // unlike the TokenExpired subscriptions.
            CrmPersonsViewModel.ApplyRules += CrmPersonsViewModelOnApplyRules;
            CrmRelatedObjectsViewModel.ApplyRules += CrmRelatedObjectsViewModelOnApplyRules;
            CurrentCrmInstance = CrmInstance.Default;

            _defaultCrmLabel = string.Format(Lannolia.OutlookDesktopAddIn.Properties.Resources.LogToCrm, "CRM");
        }

        public ICrmPersonsViewModel CrmPersonsViewModel { get; set; }

        public ICrmRelatedObjectsViewModel CrmRelatedObjectsViewModel { get; set; }

        public CrmInstance CurrentCrmInstance
        {
            get => _currentCrmInstance;
            set
            {
                Set(ref _currentCrmInstance, value);
                RaisePropertyChanged(() => IsCrmVisible);
            }
        }

        /// <summary>
        /// A null CurrentCrmInstance gives a null Type, which is not equal to CrmType.None, so
        /// visibility then depends only on CrmEnabled.
        /// </summary>
        public bool IsCrmVisible => CurrentCrmInstance?.Type != CrmType.None && CrmEnabled;

        public string CrmCheckboxLabel
        {
            get => _crmLabel;
            set { Set(ref _crmLabel, value); }
        }

        public bool PersonObjectsEnabled
        {
            get => _personObjectsEnabled;
            set => Set(ref _personObjectsEnabled, value);
        }

        public bool RelatedObjectsEnabled
        {
            get => _relatedObjectsEnabled;
            set => Set(ref _relatedObjectsEnabled, value);
        }

        public bool IsCrmChecked
        {
            get => _isCrmChecked;
            set
            {
                // Returning early on an unchanged value keeps a manual panel toggle from being
                // overwritten; a real change opens or closes the panel to match.
                if (value == _isCrmChecked) return;
                Set(ref _isCrmChecked, value);
                _isCrmPanelVisible = value;
                RaisePropertyChanged(() => IsCrmPanelVisible);
            }
        }

        /// <summary>
        /// The panel shows only when its own toggle is on and CRM is enabled.
        /// </summary>
        public bool IsCrmPanelVisible => _isCrmPanelVisible && CrmEnabled;

        public bool IsLoadingData
        {
            get => _isLoadingData;
            set => Set(ref _isLoadingData, value);
        }

        public bool CrmEnabled
        {
            get => _crmEnabled;
            // Assigns without Set, so dependants are notified on every assignment, including one
            // with an unchanged value, while no change event is raised for CrmEnabled itself.
            set
            {
                _crmEnabled = value;
                RaisePropertyChanged(() => IsCrmVisible);
                RaisePropertyChanged(() => IsCrmPanelVisible);
            }
        }

        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set => Set(ref _isLoggedIn, value);
        }
        public bool IsLoadingField { get; set; }

        public ICommand ChangeCrmPanelVisibilityCommand { get; }

        public CrmObjectsBaseViewModel CrmPopupViewModel
        {
            get => _crmPopupViewModel;
            set
            {
                Set(ref _crmPopupViewModel, value);
            }
        }

        public string PersonObjectsColumnWidth
        {
            get => _personObjectsColumnWidth;
            set => Set(ref _personObjectsColumnWidth, value);
        }

        /// <summary>
        /// Set to true by ToggleCrmCheckbox; once true, ModifyCrmStateBasedOnRecipients stops
        /// changing the checkbox.
        /// </summary>
        public bool IsCrmManuallyChecked { get; set; }

        /// <summary>
        /// Computed by the related-objects ApplyRules handler for non-draft applies; it blocks
        /// automatic related suggestions and is passed to the persons popup.
        /// </summary>
        public bool IsRelatedToSelected { get; set; }

        public bool IsNoneSelected { get; set; }

        public async Task GetCrmData(MailDraft mailDraft = null)
        {
            try
            {
                // Stays true for the whole load; the finally block clears it even when a step
                // throws.
                IsLoadingData = true;
                await InitializeCurrentInstance();

                // Sent after InitializeCurrentInstance so PersonObjectsEnabled reflects the loaded
                // ruleset.
                Messenger.Default.Send(new SetCrmColumnsWidth(PersonObjectsEnabled));

                // Selections are restored only for a saved draft; null object lists become empty
                // collections.
                if (mailDraft?.DraftId != null)
                {
                    CrmPersonsViewModel.CrmObjects = new ObservableCollection<CrmCheckedModel>(mailDraft.PersonObjects ?? new List<CrmCheckedModel>());
                    CrmRelatedObjectsViewModel.CrmObjects = new ObservableCollection<CrmCheckedModel>(mailDraft.RelatedObjects ?? new List<CrmCheckedModel>());

                    // Both children get the same arguments with IsDraft set, so their ApplyRules
                    // handlers take the draft branches.
                    var args = GetApplyCommandArgs(mailDraft);
                    CrmPersonsViewModel.ApplyCommand.Execute(args);
                    CrmRelatedObjectsViewModel.ApplyCommand.Execute(args);
                }
                else
                {
                    CrmPersonsViewModel.SelectionText = Lannolia.OutlookDesktopAddIn.Properties.Resources.CrmNoSelection;
                    CrmRelatedObjectsViewModel.SelectionText = Lannolia.OutlookDesktopAddIn.Properties.Resources.CrmNoSelection;
                }

                // Popups are initialized after the collections are restored. SetCrmState runs last
                // and overrides the checkbox value set in InitializeCurrentInstance with the
                // draft's saved value when a draft exists.
                InitializePopups();
                SubscribeToTokenExpiredEvents();
                SetCrmState(mailDraft?.DraftId != null);
            }
            catch (Exception e)
            {
                // Any failure unchecks CRM; the exception is logged and reported but not rethrown.
                IsCrmChecked = false;
                _loggerService.Log("CRM initialization error", e, LogLevel.Error);
                _telemetryService.Notify(e);
            }
            finally
            {
                IsLoadingData = false;
            }
        }

        /// <summary>
        /// Async void event handler, so every exception has to be caught here because no caller
        /// awaits it. It fills in missing suggestions, applies person suggestions, then updates
        /// related objects from the same response.
        /// </summary>
        private async void CrmPersonsViewModelOnApplyRules(object sender, ResponseEventArgs e)
        {
            try
            {
                if (e.CrmSuggestionsResponse == null)
                {
                    // This is a case where Person Objects are disabled but Related Objects are enabled.
                    // We call GetSuggestions with the manually added recipients because we need them for Related Objects.
                    e.CrmSuggestionsResponse = await _crmServiceWrapper.GetSuggestions(CrmPersonsViewModel.CrmObjects.Where(i => !i.IsNone()).ToList());
                }
                // Receives a snapshot list of the current related objects rather than the live
                // collection.
                CrmPersonsViewModel.DisableRelatedObjects(CrmRelatedObjectsViewModel.CrmObjects.ToList());
                CrmPersonsViewModel.ApplySuggestions(e.CrmSuggestionsResponse?.PersonObjects?.Select(i => i.Object).ToList());

                // Related suggestions are applied only for a non-draft apply and when the user has
                // not selected related objects; otherwise only the selection text is refreshed.
                if (!e.IsDraft && !IsRelatedToSelected)
                {
                    CrmRelatedObjectsViewModel.ApplySuggestions(e.CrmSuggestionsResponse?.RelatedObjects?.Select(i => i.Object).ToList());
                }
                else
                {
                    CrmRelatedObjectsViewModel.UpdateSelectionText(CrmRelatedObjectsViewModel.CrmObjects);
                }
                // The argument is true unless the first person object is a lead; an empty persons
                // collection gives null, which is not "lead", so the argument is true.
                CrmRelatedObjectsViewModel.ResetRelatedObjects(CrmPersonsViewModel.CrmObjects.FirstOrDefault()?.Entity.Type != "lead");
            }
            catch (Exception ex)
            {
                _loggerService.Log(ex, LogLevel.Error);
                // Matching the message text routes a failed refresh into TokenExpired, which tries
                // the refresh again.
                if (ex.Message == InvalidTokenError)
                {
                    TokenExpired(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Applies any related suggestions, then for non-draft applies records whether any related
        /// object is selected and whether the None entry is one of them.
        /// </summary>
        private void CrmRelatedObjectsViewModelOnApplyRules(object sender, ResponseEventArgs e)
        {
            // Apply related objects suggestions for newly received recipients.
            if (e.CrmSuggestionsResponse != null)
            {
                CrmRelatedObjectsViewModel.ApplySuggestions(e.CrmSuggestionsResponse?.RelatedObjects?.Select(i => i.Object).ToList());
            }

            if (!e.IsDraft)
            {
                IsRelatedToSelected = CrmRelatedObjectsViewModel.CrmObjects.Any(i => i.IsSelected);
                IsNoneSelected = CrmRelatedObjectsViewModel.CrmObjects.Any(i => i.IsSelected && i.Entity.Type == CrmCheckedModel.None.Entity.Type);
            }
        }

        public void ModifyCrmStateBasedOnRecipients(List<RecipientModel> recipients, string domain)
        {
            // Does nothing when logged out or after the user toggled the checkbox by hand.
            if (!IsLoggedIn || IsCrmManuallyChecked)
                return;
            if (recipients.Any())
            {
                if (Lannolia.OutlookDesktopAddIn.Properties.Settings.Default.IsCrmChecked &&
                    !CrmPopupViewModel.ApplyManually)
                {
                    IsCrmChecked = !recipients.All(r => r.EmailAddress.EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase));
                }
            }
            else
            {
                // With no recipients, falls back to the current draft's saved flag when the draft
                // has an id, otherwise to the saved setting.
                IsCrmChecked = !string.IsNullOrEmpty(_draftsRepository.CurrentDraft.DraftId) ? _draftsRepository.CurrentDraft.IsCrmChecked : Lannolia.OutlookDesktopAddIn.Properties.Settings.Default.IsCrmChecked;
            }

            if (!IsCrmChecked || !recipients.Any())
            {
                // Selections applied manually in the popup survive unchecking and an empty
                // recipient list; otherwise both children are cleared.
                if (!CrmPopupViewModel.ApplyManually)
                {
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// currentCrmCheckboxValue is the value the checkbox is changing to. The token is refreshed
        /// only when checking; a failed refresh throws before the label is changed.
        /// </summary>
        public async Task ToggleCrmCheckbox(IMailItemWrapper mailItemWrapper, bool currentCrmCheckboxValue)
        {
            try
            {
                IsCrmManuallyChecked = true;
                if (currentCrmCheckboxValue)
                {
                    await RefreshTokenIfExpired();
                }
                // Recipients are checked only when checking and still logged in after the refresh
                // attempt.
                if (IsLoggedIn & currentCrmCheckboxValue)
                {
                    mailItemWrapper.CheckRecipientsForCrm(true);
                }
                if (!currentCrmCheckboxValue)
                {
                    // Unchecking restores the default label, drops the manual-apply flag, clears
                    // the wrapper's recipients and cleans up both children.
                    CrmCheckboxLabel = _defaultCrmLabel;
                    CrmPopupViewModel.ApplyManually = false;

                    mailItemWrapper.Recipients?.Clear();
                    Cleanup();
                }
                else
                {
                    CrmCheckboxLabel = string.Format(Lannolia.OutlookDesktopAddIn.Properties.Resources.LogToCrm, CurrentCrmInstance.Type.GetDescription());
                }
            }
            catch (InvalidOperationException ex)
            {
                // This type is what RefreshTokenIfExpired throws when the refresh does not return
                // Valid; it is only logged, without telemetry.
                _loggerService.Log("The token is expired and login was not successful", ex, LogLevel.Error);
            }
            catch (Exception e)
            {
                _loggerService.Log(e, LogLevel.Error);
                _telemetryService.Notify(e);
            }
        }

        public void OpenPersonObjectsPopup()
        {
            CrmPopupViewModel = CrmPersonsViewModel as CrmObjectsBaseViewModel;
            // The persons popup gets the related-selection flags, while the related popup is
            // always opened with false for both.
            CrmPopupViewModel?.OpenPopup(IsRelatedToSelected, IsNoneSelected);
        }

        public void OpenRelatedObjectsPopup()
        {
            CrmPopupViewModel = CrmRelatedObjectsViewModel as CrmObjectsBaseViewModel;
            CrmPopupViewModel?.OpenPopup(false, false);
        }

        /// <summary>
        /// Resets both children, removes the TokenExpired subscriptions and clears the selection
        /// flags computed by the related ApplyRules handler.
        /// </summary>
        public void Cleanup()
        {
            base.Cleanup();
            CrmPersonsViewModel.Cleanup();
            CrmRelatedObjectsViewModel.Cleanup();
            CrmPersonsViewModel.TokenExpired -= TokenExpired;
            CrmRelatedObjectsViewModel.TokenExpired -= TokenExpired;
            IsRelatedToSelected = false;
            IsNoneSelected = false;
        }

        #region Private members
        /// <summary>
        /// Any status other than Valid marks the user logged out and unchecks CRM before
        /// refreshing. On success, InitializeCurrentInstance recomputes IsLoggedIn and IsCrmChecked
        /// and the popups are rebuilt; on failure an InvalidOperationException is thrown and
        /// IsLoggedIn stays false.
        /// </summary>
        public async Task RefreshTokenIfExpired()
        {
            var crmStatus = (await _crmServiceWrapper.GetStatus()).Status;
            if (crmStatus != CrmAuthenticationStatus.Valid)
            {
                IsLoggedIn = false;
                IsCrmChecked = false;
                var refreshResult = await _crmAuthenticator.RefreshToken();
                if (refreshResult == CrmAuthenticationStatus.Valid)
                {
                    await InitializeCurrentInstance();
                    InitializePopups();
                    Messenger.Default.Send(new SetCrmColumnsWidth(PersonObjectsEnabled));
                }
                else
                {
                    throw new InvalidOperationException(InvalidTokenError);
                }
            }
        }

        /// <summary>
        /// Async void handler: errors are logged only. After a successful refresh the column-width
        /// message is sent a second time, and it is also sent when the token was already valid.
        /// </summary>
        private async void TokenExpired(object sender, EventArgs e)
        {
            try
            {
                await RefreshTokenIfExpired();
                Messenger.Default.Send(new SetCrmColumnsWidth(PersonObjectsEnabled));
            }
            catch (Exception ex)
            {
                _loggerService.Log(ex, LogLevel.Error);
            }
        }

        private void SubscribeToTokenExpiredEvents()
        {
            // Removing before adding keeps exactly one subscription per child when GetCrmData runs
            // again; removing a handler that was never added has no effect.
            CrmPersonsViewModel.TokenExpired -= TokenExpired;
            CrmRelatedObjectsViewModel.TokenExpired -= TokenExpired;

            CrmPersonsViewModel.TokenExpired += TokenExpired;
            CrmRelatedObjectsViewModel.TokenExpired += TokenExpired;
        }

        private void SetCrmState(bool isDraft)
        {
            // Never checked while logged out; otherwise uses the draft's saved flag for drafts and
            // the saved setting for new mail.
            IsCrmChecked = IsLoggedIn && (isDraft ? _draftsRepository.CurrentDraft.IsCrmChecked : Lannolia.OutlookDesktopAddIn.Properties.Settings.Default.IsCrmChecked);
        }

        private void ChangeCrmPanelVisibility()
        {
            // Toggles only the panel, leaving IsCrmChecked unchanged; visibility is still gated by
            // CrmEnabled.
            _isCrmPanelVisible = !_isCrmPanelVisible;
            RaisePropertyChanged(() => IsCrmPanelVisible);
        }

        private ApplyCommandArgs GetApplyCommandArgs(MailDraft mailDraft)
        {
            // IsDraft is always true here, since this is only used when restoring a saved draft.
            return new ApplyCommandArgs()
            {
                IsDraft = true,
                ApplyManually = mailDraft.CrmAppliedManually
            };
        }

        private async Task InitializeCurrentInstance()
        {
            // A null result gives a null instance, both rule flags false, IsLoggedIn false and
            // therefore the default label. IsLoggedIn comes from the data's IsCrmChecked value.
            var crmData = await _crmServiceWrapper.GetCrmData();
            CurrentCrmInstance = crmData?.Instance;
            PersonObjectsEnabled = CurrentCrmInstance?.Ruleset?.PersonObjects?.Enabled ?? false;
            RelatedObjectsEnabled = CurrentCrmInstance?.Ruleset?.RelatedObjects?.Enabled ?? false;
            CrmCheckboxLabel = crmData?.CrmLabel;
            IsLoggedIn = crmData?.IsCrmChecked ?? false;
            IsCrmChecked = IsLoggedIn && Lannolia.OutlookDesktopAddIn.Properties.Settings.Default.IsCrmChecked;
            if (!IsCrmChecked)
            {
                CrmCheckboxLabel = _defaultCrmLabel;
            }
        }

        private void InitializePopups()
        {
            // The persons popup is chosen when person objects are enabled; each child receives its
            // ruleset section, which may be null, plus the current label.
            CrmPopupViewModel = PersonObjectsEnabled ? CrmPersonsViewModel as CrmObjectsBaseViewModel : CrmRelatedObjectsViewModel as CrmObjectsBaseViewModel;
            CrmPersonsViewModel.Initialize(CurrentCrmInstance?.Ruleset?.PersonObjects, CrmCheckboxLabel);
            CrmRelatedObjectsViewModel.Initialize(CurrentCrmInstance?.Ruleset?.RelatedObjects, CrmCheckboxLabel);
        }
        #endregion
    }
}
