/*
 * Runs the search tab: the typed text and the Filter go through DoSearch into CreateSearchTask,
 * which calls the improved or the plain search and converts the model into
 * ChannelNodeItemViewModel rows; later pages come through DoLoadNextPageCommandExecuted.
 * _searchNumber is a generation counter: each asynchronous step records it first and drops its
 * results if a newer search or a cancel changed it meanwhile. Tags and file types are kept twice,
 * as full lists and as the shown lists, which the improved search narrows and Clear all restores.
 * Filter changes start a new search while the tab is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;
using Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels
{
    public class SearchTabViewModel : PageableTabViewModel, ISearchTabViewModel
    {
        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private readonly ITagCategoriesWrapper _tagCategoriesWrapper;
        private readonly ISuggestionProvider _suggestionProvider;

        /// <summary>
        /// Every tag from the last LoadMyTags; searches work on copies, so this list itself is not
        /// narrowed.
        /// </summary>
        private List<Tag> _allTags = new List<Tag>();
        /// <summary>
        /// The file types built by SetListOfAvailableFileTypes; like _allTags it is only copied, so
        /// Clear all can restore it.
        /// </summary>
        private List<CheckedItem> _allFileTypes = new List<CheckedItem>();
        /// <summary>
        /// Generation number of the latest search, incremented by DoSearch and by
        /// HandleCancelSearchNavigation. Example: search 1 is still waiting when search 2 starts;
        /// search 1 then sees 1 != 2 and returns without touching the results.
        /// </summary>
        private int _searchNumber;

        private bool _isSpinnerVisibleInTags;
        /// <summary>
        /// The shown filter lists, which the improved search replaces with narrowed ones on its
        /// first page.
        /// </summary>
        private List<CheckedItem> _tags = new List<CheckedItem>();
        private List<CheckedItem> _fileTypes = new List<CheckedItem>();
        /// <summary>
        /// Its PropertyChanged is subscribed only through the Filter setter, so assign the filter
        /// through the property.
        /// </summary>
        private Filter _filter;
        private bool _shouldClearFilters;
        private bool _searchPopupIsVisible;
        private bool _searchTabIsActive;
        private bool _historyIsVisible;
        private bool _noHistoryMessageIsVisible;
        private bool _isFiltersPopupOpened;
        private SearchResults _searchResults;
        private string _searchText;
        private bool _isBackButtonVisible;
        private bool _isEnterSearchQueryVisible;
        private bool _isInsideFolder;
        private bool _isApplyingFilters;
        private bool _placeholderIsVisible;
        private ObservableCollection<Suggestion> _autocompleteHistory = new ObservableCollection<Suggestion>();

        /// <summary>
        /// Creates only the combo box view model; every injected service stays null.
        /// </summary>
        public SearchTabViewModel()
        {
            MultiComboBoxViewModel = new MultiComboBoxViewModel();
        }

        public SearchTabViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            ISelectionTrackingService selectionTrackingService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ILoggerService loggerService,
            IPerformanceCounterService performanceCounterService,
            ITelemetryService telemetryService,
            ITagCategoriesWrapper tagCategoriesWrapper,
            ISuggestionProvider suggestionProvider,
            IMultiComboBoxViewModel multiComboBoxViewModel) : base(
            lannoliaApiLogicService,
            selectionTrackingService,
            loggerService,
            performanceCounterService,
            telemetryService)
        {
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            _tagCategoriesWrapper = tagCategoriesWrapper;
            _suggestionProvider = suggestionProvider;
            MultiComboBoxViewModel = multiComboBoxViewModel;

            // A folder in the results can be opened only when a current row with that node id is a
            // folder or smart folder.
            OpenFolderCommand = new RelayCommand<string>(OpenFolderCommandExecuted, OpenFolderCommandCanExecute);
            CloseSearchPopupCommand = new RelayCommand(CloseSearchPopupCommandExecuted);

            // Nothing is loaded until the first search.
            IsSpinnerVisible = false;
            IsInitializing = false;
        }

        /// <summary>
        /// Raised only when SearchTabIsActive really changes, with the new value.
        /// </summary>
        public event EventHandler<bool> SearchTabActivation;

        /// <summary>
        /// Raised on every change of a Filter property, whether or not the tab is active.
        /// </summary>
        public event EventHandler FilterChanged;

        /// <summary>
        /// Raised after the first page of a search has been applied; stale or failed searches do
        /// not raise it.
        /// </summary>
        public event EventHandler SearchUpdated;

        public IMultiComboBoxViewModel MultiComboBoxViewModel { get; }

        public RelayCommand<string> OpenFolderCommand { get; }

        public RelayCommand CloseSearchPopupCommand { get; }

        public bool IsSpinnerVisibleInTags
        {
            get => _isSpinnerVisibleInTags;
            set => Set(ref _isSpinnerVisibleInTags, value);
        }

        public List<CheckedItem> Tags
        {
            get => _tags;
            set => Set(ref _tags, value);
        }

        public List<CheckedItem> FileTypes
        {
            get => _fileTypes;
            set => Set(ref _fileTypes, value);
        }

        /// <summary>
        /// Detaches the old filter before Set, so only the current filter starts searches.
        /// Assigning the same instance again detaches then reattaches it, leaving one subscription;
        /// null leaves none.
        /// </summary>
        public Filter Filter
        {
            get => _filter;
            set
            {
                if (_filter != null)
                {
                    _filter.PropertyChanged -= FilterOnPropertyChanged;
                }

                Set(ref _filter, value);

                if (_filter != null)
                {
                    _filter.PropertyChanged += FilterOnPropertyChanged;
                }
            }
        }

        public bool ShouldClearFilters
        {
            get => _shouldClearFilters;
            set => Set(ref _shouldClearFilters, value);
        }

        /// <summary>
        /// Read once at the start of each DoSearch; when true, the search first restores the full
        /// tag and file type lists.
        /// </summary>
        public bool IsClearAllAction { get; set; }

        /// <summary>
        /// Together with IsInsideFolder, decides whether cancelling the search sends the view back
        /// to TabIndexBeforeSearch.
        /// </summary>
        public bool WasInsideSearchFolder { get; set; }

        public int TabIndexBeforeSearch { get; set; }

        public bool SearchPopupIsVisible
        {
            get => _searchPopupIsVisible;
            set => Set(ref _searchPopupIsVisible, value);
        }

        public bool SearchTabIsActive
        {
            get => _searchTabIsActive;
            set
            {
                // Set returns true only when the value changed, so assigning the current value
                // raises no SearchTabActivation.
                if (Set(ref _searchTabIsActive, value))
                {
                    SearchTabActivation?.Invoke(this, value);
                }
            }
        }

        public bool HistoryIsVisible
        {
            get => _historyIsVisible;
            set => Set(ref _historyIsVisible, value);
        }

        public bool NoHistoryMessageIsVisible
        {
            get => _noHistoryMessageIsVisible;
            set => Set(ref _noHistoryMessageIsVisible, value);
        }

        public bool IsFiltersPopupOpened
        {
            get => _isFiltersPopupOpened;
            set => Set(ref _isFiltersPopupOpened, value);
        }

        /// <summary>
        /// Chooses the source in LoadMyTags and the shape in BuildTagItems (categories or a flat
        /// list); set it before LoadMyTags.
        /// </summary>
        public bool ContentTagCategoriesEnabled { get; set; }

        /// <summary>
        /// Chooses the improved search, which also narrows the filter lists, over the plain search
        /// in CreateSearchTask.
        /// </summary>
        public bool SearchV3Enabled { get; set; }

        public SearchResults SearchResults
        {
            get => _searchResults;
            set => Set(ref _searchResults, value);
        }

        /// <summary>
        /// History entries (and the "search for" command) for the text typed so far.
        /// </summary>
        public ObservableCollection<Suggestion> AutocompleteHistory
        {
            get => _autocompleteHistory;
            set => Set(ref _autocompleteHistory, value);
        }

        public ObservableCollection<NodeIdTitleModel> PathNodesBeforeSearch { get; set; }

        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => Set(ref _isBackButtonVisible, value);
        }

        public bool IsEnterSearchQueryVisible
        {
            get => _isEnterSearchQueryVisible;
            set => Set(ref _isEnterSearchQueryVisible, value);
        }

        public string PreviousFolderId { get; set; }

        public bool IsInsideFolder
        {
            get => _isInsideFolder;
            set => Set(ref _isInsideFolder, value);
        }

        public bool IsApplyingFilters
        {
            get => _isApplyingFilters;
            set => Set(ref _isApplyingFilters, value);
        }

        public bool PlaceholderIsVisible
        {
            get => _placeholderIsVisible;
            set => Set(ref _placeholderIsVisible, value);
        }

        /// <summary>
        /// Six file types are offered in every case; URL and 3D entries are added when the
        /// organization enables them, giving six to eight. The shown list is a separate List, so
        /// replacing FileTypes leaves _allFileTypes as built.
        /// </summary>
        public void SetListOfAvailableFileTypes(OrganizationModel organizationModel)
        {
            var fileTypes = new List<CheckedItem>
            {
                CreateFileType(FilterTypeEnum.Document, Properties.Resources.Document),
                CreateFileType(FilterTypeEnum.Photo, Properties.Resources.Photo),
                CreateFileType(FilterTypeEnum.Video, Properties.Resources.Video),
                CreateFileType(FilterTypeEnum.Audio, Properties.Resources.Audio),
                CreateFileType(FilterTypeEnum.Page, Properties.Resources.PageFilter),
                CreateFileType(FilterTypeEnum.ExperiencesFolders, Properties.Resources.Experiences_Folders)
            };

            if (organizationModel.UrlAssetsEnabled)
            {
                fileTypes.Add(CreateFileType(FilterTypeEnum.Url, Properties.Resources.URL));
            }

            if (organizationModel.ThreeDimensionalAssetsEnabled)
            {
                fileTypes.Add(CreateFileType(FilterTypeEnum.ThreeDimensional, Properties.Resources.ThreeDimensional));
            }

            _allFileTypes = fileTypes;
            FileTypes = new List<CheckedItem>(fileTypes);
        }

        /// <summary>
        /// On failure the error is logged and reported and Tags keeps its previous items; the tag
        /// spinner is cleared either way. If the fetch succeeds but building the items fails,
        /// _allTags already holds the new tags.
        /// </summary>
        public async Task LoadMyTags()
        {
            try
            {
                IsSpinnerVisibleInTags = true;

                // Tag categories are built from every tag of the organization; otherwise the user's own tags are offered.
                _allTags = ContentTagCategoriesEnabled
                    ? await _lannoliaApiLogicService.GetAllTags()
                    : await _lannoliaApiLogicService.GetMyTags();

                Tags = await BuildTagItems(_allTags);
            }
            catch (Exception exception)
            {
                _loggerService.Log("Could not load tags", LogLevel.Info);
                _loggerService.Log(exception, LogLevel.Error);
                _telemetryService.Notify(exception);
            }
            finally
            {
                IsSpinnerVisibleInTags = false;
            }
        }

        /// <summary>
        /// Reads the counter without changing it, so only a search or a cancel makes these
        /// suggestions stale; overlapping history loads are applied in the order they finish.
        /// </summary>
        public async Task LoadAutocompleteHistory()
        {
            var searchNumber = _searchNumber;
            var suggestions = await _suggestionProvider.GetSuggestions(SearchText);

            // A search started while the suggestions were loading: its results stay on screen.
            if (searchNumber != _searchNumber)
            {
                return;
            }

            AutocompleteHistory = new ObservableCollection<Suggestion>(suggestions);
            // The no-history message shows when no suggestion is a History entry, for example when
            // the list is empty or holds only the search-for command.
            NoHistoryMessageIsVisible = suggestions.All(s => s.SuggestionType != SuggestionType.History);
            HistoryIsVisible = true;
        }

        public void SearchForAssets()
        {
            // Sent first, in this view's scope, so listeners can prepare before the flags change
            // and the search starts.
            Messenger.Default.Send(new PrepareForSearchMessage(), ScopeId);

            HistoryIsVisible = false;
            NoHistoryMessageIsVisible = false;
            IsEnterSearchQueryVisible = false;
            PlaceholderIsVisible = false;
            IsBackButtonVisible = true;
            IsInsideFolder = false;
            ShouldClearFilters = false;
            // Set before DoSearch: DoSearch's Clear all branch stops when the tab is inactive, and
            // filter changes search only while it is active.
            SearchTabIsActive = true;

            DoSearch();
        }

        /// <summary>
        /// async void: every exception is caught and logged here, since no caller awaits it.
        /// </summary>
        public async void DoSearch()
        {
            var searchNumber = ++_searchNumber;
            var isClearAllAction = IsClearAllAction;

            try
            {
                if (isClearAllAction)
                {
                    // Clear all offers every tag and file type again; without an active search nothing more is done.
                    FileTypes = new List<CheckedItem>(_allFileTypes);
                    Tags = await BuildTagItems(_allTags);

                    if (!SearchTabIsActive || searchNumber != _searchNumber)
                    {
                        return;
                    }
                }

                _performanceCounterService.StartEvent(Consts.SearchAndLoadFirstPageEvent);
                ErrorMessage = null;
                IsSpinnerVisible = true;
                // Cancels channel-node loading still running from the base class and resets
                // paging, so results start again from page 0.
                CancelLoadingChannelNodes();
                ResetPagings();

                var searchResults = await CreateSearchTask(SearchText, Filter);
                // A newer search or a cancel started while this one waited; the state it set is
                // left alone.
                if (searchNumber != _searchNumber)
                {
                    return;
                }

                SearchResults = searchResults;
                ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>(searchResults.ChannelNodeItemViewModels);
                // Brings each new row's check mark in line with the selection service.
                Invalidate();
                UpdateSearchText(searchResults);
                // For example, 20 rows of 57 matches leaves more pages to load; 57 of 57 marks the
                // list complete.
                IsAllPagesLoaded = ChannelNodes.Count >= searchResults.SearchedItemsCount;
                LoadImagesForChannelNodes(ChannelNodes);

                SearchUpdated?.Invoke(this, EventArgs.Empty);
                _performanceCounterService.StopAndLogEvent(Consts.SearchAndLoadFirstPageEvent);
            }
            catch (Exception exception)
            {
                _loggerService.Log($"Search for '{SearchText}' failed", LogLevel.Info);
                _loggerService.Log(exception, LogLevel.Error);
                _telemetryService.Notify(exception);
            }
            finally
            {
                // Only the latest search clears the spinners, so an older search ending late does
                // not hide the spinner of one still running.
                if (searchNumber == _searchNumber)
                {
                    IsSpinnerVisible = false;
                    IsApplyingFilters = false;
                }
            }
        }

        /// <summary>
        /// pageNumber is zero-based and cast to uint along with the default search page size;
        /// DoSearch asks for page 0 and paging passes later numbers.
        /// </summary>
        public async Task<SearchResults> CreateSearchTask(string keywords, Filter filter, int pageNumber = 0)
        {
            var pagingParam = new PagingParam((uint)pageNumber, (uint)Consts.DefaultSearchPageSize);
            SearchResultsModel searchResultsModel;

            if (SearchV3Enabled)
            {
                // The improved search keeps in these lists only the tags and file types that have results.
                var tags = new List<Tag>(_allTags);
                var fileTypes = new List<CheckedItem>(_allFileTypes);
                searchResultsModel = await _lannoliaApiLogicService.ImprovedSearchChannelNodes(keywords, filter, tags, fileTypes, pagingParam);

                // Only the first page replaces the shown filter lists, so loading more pages does
                // not rebuild them.
                if (pageNumber == 0)
                {
                    Tags = await BuildTagItems(tags);
                    FileTypes = fileTypes;
                }
            }
            else
            {
                searchResultsModel = await _lannoliaApiLogicService.SearchChannelNodes(keywords, filter, pagingParam);
            }

            return searchResultsModel.Convert(_channelNodeItemViewModelFactory);
        }

        /// <summary>
        /// Hides the popups and marks the tab inactive without touching the counter, so a search
        /// already running still applies its results.
        /// </summary>
        public void HandleSwitchFromSearch()
        {
            HistoryIsVisible = false;
            NoHistoryMessageIsVisible = false;
            IsFiltersPopupOpened = false;
            SearchTabIsActive = false;
        }

        public void HandleCancelSearchNavigation()
        {
            // Makes every pending search, page or history load stale, so none of them lands after
            // the reset.
            _searchNumber++;
            HistoryIsVisible = false;
            NoHistoryMessageIsVisible = false;
            IsEnterSearchQueryVisible = false;
            IsFiltersPopupOpened = false;
            SearchResults = null;
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();
            // The setter detaches the old filter, and assigning a new one raises no filter change,
            // so no search starts here.
            Filter = new Filter();
            ShouldClearFilters = true;

            // A folder opened from the results moved the view to the channels tab: go back to the tab used before the search.
            if (WasInsideSearchFolder || IsInsideFolder)
            {
                Messenger.Default.Send(new ChangeTabIndexMessage(TabIndexBeforeSearch), ScopeId);
            }

            IsInsideFolder = false;
            WasInsideSearchFolder = false;
        }

        /// <summary>
        /// Re-reads each row's check mark from the selection service.
        /// </summary>
        public override void Invalidate()
        {
            foreach (var node in ChannelNodes)
            {
                node.IsChecked = _selectionTrackingService.IsSelected(node);
            }
        }

        /// <summary>
        /// Errors are not caught here and reach the caller, while finally still clears the spinner.
        /// A stale call returns true and adds nothing. Otherwise the page is appended with its
        /// check marks set and its images requested.
        /// </summary>
        protected override async Task<bool> DoLoadNextPageCommandExecuted(int pageNumber)
        {
            var searchNumber = _searchNumber;
            try
            {
                IsSpinnerVisible = true;
                var searchResults = await CreateSearchTask(SearchText, Filter, pageNumber);
                if (searchNumber != _searchNumber)
                {
                    return true;
                }

                var nodes = searchResults.ChannelNodeItemViewModels;
                foreach (var node in nodes)
                {
                    node.IsChecked = _selectionTrackingService.IsSelected(node);
                }

                ChannelNodes.AddRange(nodes);
                LoadImagesForChannelNodes(nodes);

                // True when the page came back short or every match is now loaded; for example 40
                // rows after a full page, with 57 matches, gives false.
                return nodes.Count < Consts.DefaultSearchPageSize || ChannelNodes.Count >= searchResults.SearchedItemsCount;
            }
            finally
            {
                IsSpinnerVisible = false;
            }
        }

        /// <summary>
        /// The Id is the enum member's name, for example "Document".
        /// </summary>
        private static CheckedItem CreateFileType(FilterTypeEnum filterType, string name)
        {
            return new CheckedItem
            {
                Id = filterType.ToString(),
                Name = name,
                FilterType = filterType,
                // a leaf entry: the pickers look into the Items of Category entries only
                ItemType = ItemType.Tag
            };
        }

        /// <summary>
        /// With categories enabled the wrapper builds a category list from the tags and converts
        /// it; otherwise each tag becomes one flat entry carrying its facet count.
        /// </summary>
        private async Task<List<CheckedItem>> BuildTagItems(List<Tag> tags)
        {
            if (ContentTagCategoriesEnabled)
            {
                return (await _tagCategoriesWrapper.BuildTagCategoriesList(tags)).ToCheckedItems();
            }

            return tags.Select(tag => new CheckedItem
            {
                Id = tag.Id,
                Name = tag.Name,
                ItemType = ItemType.Tag,
                FacetCount = tag.FacetCount
            }).ToList();
        }

        /// <summary>
        /// IsApplyingFilters is cleared by the finally of the latest DoSearch.
        /// </summary>
        private void FilterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterChanged?.Invoke(this, EventArgs.Empty);

            if (!SearchTabIsActive)
            {
                return;
            }

            IsApplyingFilters = true;
            DoSearch();
        }

        /// <summary>
        /// False when ChannelNodes is null or when no row with that id is a folder.
        /// </summary>
        private bool OpenFolderCommandCanExecute(string nodeId)
        {
            return ChannelNodes != null &&
                   ChannelNodes.Any(n => n.ChannelNode.NodeId == nodeId && n.ChannelNode.IsFolderOrSmartFolder);
        }

        private void OpenFolderCommandExecuted(string nodeId)
        {
            // The ScopeId token limits delivery to recipients registered with the same token.
            Messenger.Default.Send(new OpenFolderFromSearchTabMessage { NodeId = nodeId }, ScopeId);
        }

        private void CloseSearchPopupCommandExecuted()
        {
            SearchPopupIsVisible = false;
            // The flag is saved at once instead of waiting for the save at shutdown.
            Properties.Settings.Default.SearchPopupWasDisplayed = true;
            Properties.Settings.Default.Save();
        }
    }
}
