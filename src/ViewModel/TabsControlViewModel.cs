/*
 * Coordinates the five tab view models of one scope: it forwards the scope id to each tab, marks
 * only the chosen tab selected, and runs a tab's return command when the user switches to it. Tab
 * changes go through SelectedTabIndex, which throttles rapid switches and notifies listeners
 * through SelectedTabIndexChanged and, once initialization has finished, a messenger message under
 * the scope id. DoInitialize registers messenger handlers under ScopeId and loads the Recent and
 * Collections tabs and the search tags in parallel, while the Uploads tab is loaded separately
 * through GetUploadsInitializeTabTask. Cleanup resets every tab and returns to the Channels tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class TabsControlViewModel : ErrorMessageViewModel, ITabsControlViewModel
    {
        /// <summary>
        /// Minimum gap in milliseconds between two accepted SelectedTabIndex assignments.
        /// </summary>
        private const int SelectedTabChangeDelta = 200;
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Time of the last accepted tab change; MinValue lets the next assignment through
        /// immediately.
        /// </summary>
        private DateTime _selectedIndexAssignTime = DateTime.MinValue;
        private bool _isUploadsTabSelected;
        private int _selectedTabIndex;
        private CancellationTokenSource _tokenSource;
        private string _scopeId;

        public TabsControlViewModel(
            ILoggerService loggerService,
            UploadTabViewModel uploadTabViewModel,
            ChannelTabViewModel channelTabViewModel,
            RecentTabViewModel recentTabViewModel,
            CollectionsTabViewModel collectionsTabViewModel,
            ISearchTabViewModel searchTabViewModel)
        {
            _loggerService = loggerService;
            RecentTabViewModel = recentTabViewModel;
            CollectionsTabViewModel = collectionsTabViewModel;
            UploadTabViewModel = uploadTabViewModel;
            ChannelTabViewModel = channelTabViewModel;
            SearchTabViewModel = searchTabViewModel;
            _tokenSource = new CancellationTokenSource();
            // Keeps IsUploadsTabSelected in step when the search tab becomes active or inactive
            // without any tab index change.
            SearchTabViewModel.SearchTabActivation += SearchTabViewModelOnSearchTabActivation;
            SearchTabViewModel.SearchText = string.Empty;
        }

        /// <summary>
        /// Design-time constructor: only the search and channel tabs are created, with sample popup
        /// states, and the other tab properties stay null; outside design mode it creates nothing.
        /// </summary>
        public TabsControlViewModel()
        {
            if (IsInDesignMode)
            {
                SearchTabViewModel = new SearchTabViewModel();
                SearchTabViewModel.SearchPopupIsVisible = false;
                SearchTabViewModel.IsFiltersPopupOpened = true;
                SearchTabViewModel.SearchText = string.Empty;
                ChannelTabViewModel = new ChannelTabViewModel();
            }
        }

        public bool IsInitializationFinished { get; set; }

        public string ScopeId
        {
            get => _scopeId;
            set
            {
                // Every assignment, even of the same value, pushes the id to all five tabs and
                // calls their RegisterEventHandlers again; DoInitialize uses this value as its
                // messenger token, so it has to be set first.
                _scopeId = value;
                foreach (var viewModel in GetTabsList())
                {
                    viewModel.ScopeId = _scopeId;
                    viewModel.RegisterEventHandlers();
                }
            }
        }

        public ObservableCollection<ChannelNodeItemViewModel> ChannelNodesOnSelectedTab
        {
            get => GetChannelNodesByTabIndex();
        }
        public RecentTabViewModel RecentTabViewModel { get; }
        public ChannelTabViewModel ChannelTabViewModel { get; }
        public UploadTabViewModel UploadTabViewModel { get; }
        public CollectionsTabViewModel CollectionsTabViewModel { get; }
        public ISearchTabViewModel SearchTabViewModel { get; }

        public bool IsUploadsTabSelected
        {
            get => _isUploadsTabSelected;
            set => Set(ref _isUploadsTabSelected, value);
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Negative values are ignored and leave the current tab unchanged.
                if (value < 0)
                {
                    return;
                }

                // workaround. Prevent switching faster then 200ms
                if (DateTime.Now.Subtract(_selectedIndexAssignTime) < TimeSpan.FromMilliseconds(SelectedTabChangeDelta))
                {
                    // A blocked assignment is dropped, not queued: after a change accepted at 0
                    // ms, one at 150 ms is lost and one at 250 ms goes through, whether it comes
                    // from the view, a message or code.
                    return;
                }

                // Search state is handed off before the new tab is processed, whichever tab is
                // chosen.
                SearchTabViewModel.HandleSwitchFromSearch();

                // Entering Channels, Collections or Uploads runs that tab's return command when
                // CanExecute allows it; Recent and Search have no case here.
                switch (value)
                {
                    case (int)LannoliaTab.Channels:
                        if (ChannelTabViewModel.ReturnToFolderCommand.CanExecute(null))
                        {
                            ChannelTabViewModel.ReturnToFolderCommand.Execute(null);
                        }

                        break;
                    case (int)LannoliaTab.Collections:
                        if (CollectionsTabViewModel.ReturnToCollectionsCommand.CanExecute(null))
                        {
                            CollectionsTabViewModel.ReturnToCollectionsCommand.Execute(null);
                        }

                        break;
                    case (int)LannoliaTab.Uploads:
                        if (UploadTabViewModel.ReturnToFolderCommand.CanExecute(null))
                        {
                            UploadTabViewModel.ReturnToFolderCommand.Execute(null);
                        }

                        break;
                }

                Set(ref _selectedTabIndex, value);
                // The index is used as a position in GetTabsList, so it must be 0 to 4 and match
                // that list's order; a larger value throws on the indexer.
                var items = GetTabsList();
                foreach (var item in items)
                {
                    item.IsSelected = false;
                }

                items[_selectedTabIndex].IsSelected = true;
                // The tab message is only sent after the owner sets IsInitializationFinished, so
                // changes made while starting up reach no messenger recipients.
                if (IsInitializationFinished)
                {
                    Messenger.Default.Send(new TabProcessingMessage(value), ScopeId);
                }

                // Dispatcher.CurrentDispatcher belongs to the calling thread, so the event is
                // raised synchronously on that thread before the timestamp is taken.
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    OnSelectedTabIndexChanged(value);
                });

                // The timestamp is set only after all the work, so the 200 ms gap counts from the
                // end of this change.
                _selectedIndexAssignTime = DateTime.Now;
                // The Uploads flag stays false while the search tab is active, even if Uploads is
                // the selected index.
                IsUploadsTabSelected = (value == (int)LannoliaTab.Uploads) && !SearchTabViewModel.SearchTabIsActive;
            }
        }

        public event EventHandler<SelectedTabIndexChangedEventArgs> SelectedTabIndexChanged;

        public async Task DoInitialize(CancellationToken token, OrganizationModel organizationModel)
        {

            // All three handlers are registered with ScopeId as token, so only messages sent under
            // the same scope reach this instance.
            Messenger.Default.Register<OpenFolderFromSearchTabMessage>(this, ScopeId, OpenFolderFromSearchTab);
            Messenger.Default.Register<PrepareForSearchMessage>(this, ScopeId, (message) =>
            {
                // The tab to return to is captured only on the first entry into search; while
                // already inside a search folder the earlier value is kept.
                if (!SearchTabViewModel.WasInsideSearchFolder)
                {
                    SearchTabViewModel.TabIndexBeforeSearch = SelectedTabIndex;
                }

                SearchTabViewModel.PreviousFolderId = ChannelTabViewModel.LastPathNode?.NodeId;
                ChannelTabViewModel.IsSearchAction = true;
            });

            Messenger.Default.Register<ChangeTabIndexMessage>(this, ScopeId, (message) =>
            {
                // Goes through the setter, so the negative-index check and the 200 ms throttle
                // also apply to messenger requests.
                SelectedTabIndex = message.TabIndex;
            });
            token.ThrowIfCancellationRequested();
            ErrorMessage = null;

            // Settings
            ChannelTabViewModel.IsPersonalContentAllowed = organizationModel.PersonalContentEnabled;
            // Personal content settings come from the organization here; HandlePersonalContent
            // sets the same two properties from a user permission.
            UploadTabViewModel.IsVisible = organizationModel.PersonalContentEnabled;
            token.ThrowIfCancellationRequested();

            // Load data
            token.ThrowIfCancellationRequested();
            // OBV-368 - load data in parallel
            var recentTabTask = _loggerService.RunAndTrackDurationAsync(RecentTabViewModel.Initialize, token, string.Format(Resources.InitTabForFirstTime, Resources.Recent));
            // Recent and Collections start together and are awaited with the search tags; the
            // token is passed to both tab initializations but not to LoadMyTags, and a failure in
            // any of the three surfaces when WhenAll is awaited.
            var collectionTabTask = _loggerService.RunAndTrackDurationAsync(CollectionsTabViewModel.Initialize, token, string.Format(Resources.InitTabForFirstTime, Resources.Collections));
            await Task.WhenAll(recentTabTask, collectionTabTask, SearchTabViewModel.LoadMyTags());
            token.ThrowIfCancellationRequested();
        }

        public Task GetUploadsInitializeTabTask(CancellationToken token)
        {
            // Uploads is not part of DoInitialize; the caller decides when to start this tracked
            // initialization.
            return _loggerService.RunAndTrackDurationAsync(UploadTabViewModel.Initialize, token, string.Format(Resources.InitTabForFirstTime, Resources.MyFiles));
        }

        public override void Cleanup()
        {
            // The current token source is cancelled and replaced with a fresh one, so the view
            // model can be used again after cleanup.
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
            RecentTabViewModel.Cleanup();
            ChannelTabViewModel.Cleanup();
            CollectionsTabViewModel.Cleanup();
            UploadTabViewModel.Cleanup();
            SearchTabViewModel.Cleanup();
            // Clearing the timestamp lets the following Channels assignment pass the 200 ms
            // throttle even right after a user switch.
            _selectedIndexAssignTime = DateTime.MinValue;
            SelectedTabIndex = (int)LannoliaTab.Channels;
            base.Cleanup();
        }

        /// <summary>
        /// Only resets search text and flags; SelectedTabIndex is left as it is.
        /// </summary>
        public void BackToTabBeforeSearch()
        {
            SearchTabViewModel.SearchText = string.Empty;
            SearchTabViewModel.IsBackButtonVisible = false;
            SearchTabViewModel.SearchTabIsActive = false;
            ChannelTabViewModel.IsSearchAction = false;
        }

        public void UncheckAllNodes()
        {
            // Clears checkboxes in every tab's node collection, including tabs not currently
            // shown.
            foreach (var node in RecentTabViewModel.ChannelNodes)
            {
                node.IsChecked = false;
            }

            foreach (var node in ChannelTabViewModel.ChannelNodes)
            {
                node.IsChecked = false;
            }

            foreach (var node in CollectionsTabViewModel.ChannelNodes)
            {
                node.IsChecked = false;
            }

            foreach (var node in UploadTabViewModel.ChannelNodes)
            {
                node.IsChecked = false;
            }

            foreach (var node in SearchTabViewModel.ChannelNodes)
            {
                node.IsChecked = false;
            }
        }

        public void HandleCancelSearchNavigation()
        {
            // Local search state is reset before the search tab handles the cancel itself.
            BackToTabBeforeSearch();
            SearchTabViewModel.HandleCancelSearchNavigation();
        }

        public ReadOnlyCollection<IBaseTabViewModel> GetTabsList()
        {
            // A new list is built on each call; its order Recent, Channels, Collections, Uploads,
            // Search is what the SelectedTabIndex setter indexes into.
            return new ReadOnlyCollection<IBaseTabViewModel>(new List<IBaseTabViewModel> { RecentTabViewModel, ChannelTabViewModel, CollectionsTabViewModel, UploadTabViewModel, SearchTabViewModel });
        }

        public void HandlePersonalContent(bool userPermissionPersonalContent)
        {
            ChannelTabViewModel.IsPersonalContentAllowed = userPermissionPersonalContent;
            UploadTabViewModel.IsVisible = userPermissionPersonalContent;
        }

        private ObservableCollection<ChannelNodeItemViewModel> GetChannelNodesByTabIndex()
        {
            // Unlike the setter, this maps by LannoliaTab value; an unknown index yields a new
            // empty collection that belongs to no tab.
            switch (SelectedTabIndex)
            {
                case (int)LannoliaTab.Recent:
                    return RecentTabViewModel.ChannelNodes;
                case (int)LannoliaTab.Channels:
                    return ChannelTabViewModel.ChannelNodes;
                case (int)LannoliaTab.Collections:
                    return CollectionsTabViewModel.ChannelNodes;
                case (int)LannoliaTab.Uploads:
                    return UploadTabViewModel.ChannelNodes;
                case (int)LannoliaTab.Search:
                    return SearchTabViewModel.ChannelNodes;
                default:
                    return new ObservableCollection<ChannelNodeItemViewModel>();
            }
        }

        private void OnSelectedTabIndexChanged(int currentSelectedTabIndex)
        {
            SelectedTabIndexChanged?.Invoke(this, new SelectedTabIndexChangedEventArgs(currentSelectedTabIndex));
        }

        private async void OpenFolderFromSearchTab(OpenFolderFromSearchTabMessage arg)
        {
            // Copies the channel path as it was before search, marks the search tab as left for a
            // folder, and clears the channel list with its spinner on before switching, so the
            // Channels tab shows loading until OpenFolderFromSearchTab finishes; the switch itself
            // is subject to the 200 ms throttle.
            SearchTabViewModel.PathNodesBeforeSearch = new ObservableCollection<NodeIdTitleModel>(ChannelTabViewModel.PathNodes);
            SearchTabViewModel.IsInsideFolder = true;
            SearchTabViewModel.WasInsideSearchFolder = true;
            SearchTabViewModel.IsBackButtonVisible = true;
            SearchTabViewModel.SearchTabIsActive = false;
            SearchTabViewModel.PlaceholderIsVisible = false;
            ChannelTabViewModel.IsInitializing = true;
            ChannelTabViewModel.IsSpinnerVisible = true;
            ChannelTabViewModel.ChannelNodes.Clear();
            SelectedTabIndex = (int)LannoliaTab.Channels;
            await ChannelTabViewModel.OpenFolderFromSearchTab(arg.NodeId);
        }

        private void SearchTabViewModelOnSearchTabActivation(object sender, bool searchTabIsActive)
        {
            // Same rule as in the SelectedTabIndex setter, using the new activation state instead
            // of the stored one.
            IsUploadsTabSelected = (SelectedTabIndex == (int)LannoliaTab.Uploads) && !searchTabIsActive;
        }

        /// <summary>
        /// Exposes the inherited design-mode flag through the interface.
        /// </summary>
        bool ITabsControlViewModel.IsInDesignMode => IsInDesignMode;
    }
}
