/*
 * Base view model for a CRM object picker popup. The user types into a search box, TypingAssistant
 * raises Idled, DoSearchCall runs the subclass search, and the user checks items in CrmObjects.
 * OpenPopup attaches that search handler and shows the popup, and Apply or CancelAndClose must
 * follow to detach it. Apply snapshots CrmObjects into LastAppliedSelections and raises
 * ApplyRules. CancelAndClose discards uncommitted changes by rebuilding CrmObjects from that
 * snapshot. Subclasses supply searching, pruning, footer text and rulesets through the empty
 * virtual members.
 */
namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    using GalaSoft.MvvmLight.Command;
    using Lannolia.OutlookDesktopAddIn.Exceptions;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Crm;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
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
    using Resources = Properties.Resources;

    public abstract class CrmObjectsBaseViewModel : ErrorMessageViewModel
    {
        /// <summary>
        /// Static, so one value is shared by every picker instance; IsRadioButtonVisible reads it,
        /// and changing it raises no property change on any instance.
        /// </summary>
        public static bool IsCheckBoxVisible;

        protected readonly ILoggerService _loggerService;
        protected readonly IDraftsRepository _draftsRepository;
        private bool _isCrmPopupVisible;
        private string _searchPlaceholderText;
        private string _searchText;
        private bool _isSearchPerformed;
        private bool _isFooterTextVisible;
        private bool _isSpinnerVisible;
        private string _selectionText;
        /// <summary>
        /// Snapshot of the last committed selection: CancelAndClose and SetCrmObjects rebuild
        /// CrmObjects from it, and each apply overwrites it.
        /// </summary>
        private List<CrmCheckedModel> _lastAppliedSelections;
        private string _popupTitle;
        private ObservableCollection<CrmCheckedModel> _crmObjects = new ObservableCollection<CrmCheckedModel>();
        private bool _isEditIconVisible;
        private string _fieldLabel;

        /// <summary>
        /// Text changes are reported to this helper; its Idled event is wired to DoSearchCall only
        /// between OpenPopup and Apply or CancelAndClose.
        /// </summary>
        public TypingAssistant TypingAssistant { get; set; } = new TypingAssistant(300);
        /// <summary>
        /// OpenPopup sets its ApplyManually to true and CancelAndClose sets it back to false.
        /// </summary>
        public ApplyCommandArgs ApplyCommandArgs { get; set; } = new ApplyCommandArgs();

        public CrmObjectsBaseViewModel(ICrmRules crmRules, ILoggerService loggerService, IDraftsRepository draftsRepository)
        {
            _loggerService = loggerService;
            _draftsRepository = draftsRepository;

            CrmRules = crmRules;
            // Apply receives the command parameter, so the view has to pass an ApplyCommandArgs;
            // CancelCommand takes none.
            ApplyCommand = new RelayCommand<ApplyCommandArgs>(Apply);
            CancelCommand = new RelayCommand(CancelAndClose);
        }

        public event EventHandler<ResponseEventArgs> ApplyRules;

        public event EventHandler TokenExpired;

        protected ICrmRules CrmRules { get; set; }

        public ObservableCollection<CrmCheckedModel> CrmObjects
        {
            get
            {
                return _crmObjects;
            }
            set
            {
                Set(ref _crmObjects, value);
                // AreCrmObjectsEmpty is computed from this collection, so its change is announced
                // here, but only when the whole collection is replaced, not when items are added
                // or removed.
                RaisePropertyChanged(() => AreCrmObjectsEmpty);
            }
        }

        public bool AreCrmObjectsEmpty => CrmObjects == null || !CrmObjects.Any();

        public List<CrmObjectType> ObjectTypes { get; set; }

        public bool IsSpinnerVisible
        {
            get
            {
                return _isSpinnerVisible;
            }
            set
            {
                Set(ref _isSpinnerVisible, value);
            }
        }

        public int SelectedItemsCount => CrmObjects?.ToList().Count(e => e.IsSelected) ?? 0;

        public bool IsCrmPopupVisible
        {
            get
            {
                return _isCrmPopupVisible;
            }
            set
            {
                Set(ref _isCrmPopupVisible, value);
            }
        }

        public bool IsEditIconVisible
        {
            get { return _isEditIconVisible; }
            set { Set(ref _isEditIconVisible, value); }
        }

        public string FieldLabel
        {
            get { return _fieldLabel; }
            set { Set(ref _fieldLabel, value); }
        }

        public string SearchPlaceholderText
        {
            get
            {
                return _searchPlaceholderText;
            }
            set
            {
                Set(ref _searchPlaceholderText, value);
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                Set(ref _searchText, value);
            }
        }

        public bool IsSearchPerformed
        {
            get
            {
                return _isSearchPerformed;
            }
            set
            {
                Set(ref _isSearchPerformed, value);
            }
        }

        public string SelectionText
        {
            get
            {
                return _selectionText;
            }
            set
            {
                Set(ref _selectionText, value);
            }
        }

        public bool IsFooterTextVisible
        {
            get
            {
                return _isFooterTextVisible;
            }
            set
            {
                Set(ref _isFooterTextVisible, value);
                RaisePropertyChanged(() => FooterHeight);
            }
        }

        public bool IsRadioButtonVisible => !IsCheckBoxVisible;

        public string FooterHeight => IsFooterTextVisible ? "30" : "Auto";


        /// <summary>
        /// Copied from the command argument in Apply before ApplyRules is raised, so ApplyRules
        /// handlers see the current value.
        /// </summary>
        public bool ApplyManually { get; set; }

        public List<CrmCheckedModel> LastAppliedSelections
        {
            get
            {
                return _lastAppliedSelections;
            }
            set
            {
                Set(ref _lastAppliedSelections, value);
            }
        }

        public string PopupTitle
        {
            get
            {
                return _popupTitle;
            }
            set
            {
                Set(ref _popupTitle, value);
            }
        }

        public ICommand CancelCommand { get; set; }
        public ICommand ApplyCommand { get; set; }

        public virtual void Initialize([NotNull] CrmObjectRules crmObjectRules, string popupTitle)
        {
            // Looks up the localized label under the rule's TranslationFieldLabel key for the
            // current UI culture; an unknown key or a missing resource set yields null and falls
            // back to the plain FieldLabel. The empty-string default keeps a null key out of
            // GetString, which throws on null.
            FieldLabel = Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true)?.GetString(crmObjectRules?.TranslationFieldLabel ?? string.Empty) ?? crmObjectRules?.FieldLabel;
            PopupTitle = popupTitle;
            ObjectTypes = crmObjectRules?.ObjectTypes;
        }

        /// <summary>
        /// Handler for TypingAssistant.Idled; being async void, the catch below keeps a failing
        /// search from escaping to the synchronization context. Example: SearchText "a" prunes and
        /// clears IsSearchPerformed, while "ab" runs SearchByName.
        /// </summary>
        public async void DoSearchCall(object sender, EventArgs args)
        {
            IsSpinnerVisible = true;
            ErrorMessage = null;

            try
            {
                if (CanExecuteSearchCall())
                {
                    await SearchByName();
                    IsSearchPerformed = true;
                    return;
                }

                // Text under two characters: the subclass prunes unchecked results left from an
                // earlier search.
                RemoveUnselectedObjects();
                IsSearchPerformed = false;
            }
            catch (Exception e)
            {
                _loggerService.Log(e, LogLevel.Error);
            }
            finally
            {
                IsSpinnerVisible = false;
            }
        }

        public virtual void Cleanup()
        {
            ErrorMessage = null;
            SearchText = string.Empty;
            LastAppliedSelections = new List<CrmCheckedModel>();
            CrmObjects = new ObservableCollection<CrmCheckedModel>();

            // Recomputes the summary from the new empty collection so the old text does not
            // linger; base cleanup runs last.
            UpdateSelectionText(CrmObjects);
            UpdateFooterText();
            base.Cleanup();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this also works when OpenPopup
        /// never ran.
        /// </summary>
        public virtual void CancelAndClose()
        {
            IsCrmPopupVisible = false;
            TypingAssistant.Idled -= DoSearchCall;
            ApplyCommandArgs.ApplyManually = false;
            LastAppliedSelections = LastAppliedSelections ?? new List<CrmCheckedModel>();
            // The new collection holds the same CrmCheckedModel references as
            // LastAppliedSelections, so toggling IsSelected on them shows through the snapshot
            // too.
            CrmObjects = new ObservableCollection<CrmCheckedModel>(LastAppliedSelections);
            ErrorMessage = null;
            IsSearchPerformed = false;
            SearchText = string.Empty;
        }

        /// <summary>
        /// SearchText is stored before notifying the helper because DoSearchCall reads it when
        /// Idled fires.
        /// </summary>
        public void SearchTextChanged(string searchText)
        {
            SearchText = searchText;
            TypingAssistant.TextChanged();
        }

        public void UpdateSelectionText(ObservableCollection<CrmCheckedModel> crmObjects)
        {
            SelectionText = CrmRules.GetSelectionInfo(crmObjects);
        }

        public virtual void UpdateFooterText()
        { }

        public virtual void ApplyRuleset(CrmCheckedModel crmCheckedModel) { }

        /// <summary>
        /// Each call adds DoSearchCall to Idled again, so opening twice without an Apply or
        /// CancelAndClose in between runs two searches per idle.
        /// </summary>
        public virtual void OpenPopup(bool isRelatedToSelected = false, bool IsNoneSelected = false)
        {
            ApplyCommandArgs.ApplyManually = true;
            // Built from the label set by Initialize; a null FieldLabel leaves the prefix text
            // followed by a space.
            SearchPlaceholderText = $"{Resources.CrmSearchFor} {FieldLabel?.ToLower()}";
            UpdateFooterText();
            TypingAssistant.Idled += DoSearchCall;
            IsCrmPopupVisible = true;
        }

        public virtual void RemoveUnselectedObjects()
        { }

        public virtual Task SearchByName()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Falls back to an empty collection when there is no snapshot, then refreshes the summary.
        /// </summary>
        public void SetCrmObjects()
        {
            CrmObjects = LastAppliedSelections?.ToCrmCheckedModelsObservableCollection() ?? new ObservableCollection<CrmCheckedModel>();
            UpdateSelectionText(CrmObjects);
        }

        /// <summary>
        /// Turns a CrmGeneralException into the view's error state; any other exception type
        /// propagates to the caller.
        /// </summary>
        public void TryCatch(Action action)
        {
            try
            {
                action();
            }
            catch (CrmGeneralException e)
            {
                IsErrorMessageVisible = e.IsErrorMessageVisible;
                ErrorMessage = e.ErrorMessage;
            }
        }

        /// <summary>
        /// The summary is computed from CrmObjects before the subclass prunes it, and the snapshot
        /// in ApplySelections is taken after. applyCommandArgs must not be null, since its
        /// ApplyManually and IsDraft are read.
        /// </summary>
        public void Apply(ApplyCommandArgs applyCommandArgs)
        {
            UpdateSelectionText(CrmObjects);
            RemoveUnselectedObjects();
            TypingAssistant.Idled -= DoSearchCall;
            SearchText = string.Empty;

            IsSearchPerformed = false;
            IsCrmPopupVisible = false;
            ApplyManually = applyCommandArgs.ApplyManually;
            ApplySelections(applyCommandArgs.IsDraft);
        }

        /// <summary>
        /// The snapshot is taken before ApplyRules is raised, so handlers see the new
        /// LastAppliedSelections; the suggestions response is passed through and may be null.
        /// </summary>
        public void ApplySelections(bool isDraft, CrmSuggestionsResponse<CrmSuggestion> crmSuggestionsResponse = null)
        {
            IsErrorMessageVisible = false;

            SetTemporarySelectedObjects();

            ApplyRules?.Invoke(this, new ResponseEventArgs(crmSuggestionsResponse, isDraft));
        }

        protected bool CanExecuteSearchCall()
        {
            // Length is read only after the IsNullOrEmpty check passes; "a" fails, "ab" passes.
            return !SearchText.IsNullOrEmpty() && SearchText.Length >= 2;
        }

        protected virtual void OnTokenExpired()
        {
            TokenExpired?.Invoke(this, EventArgs.Empty);
        }

        private void SetTemporarySelectedObjects()
        {
            // CrmObjects must be non-null here, as it is dereferenced directly.
            LastAppliedSelections = CrmObjects.ToCrmCheckedModelsList();
        }
    }
}
