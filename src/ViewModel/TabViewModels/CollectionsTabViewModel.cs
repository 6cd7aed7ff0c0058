/*
 * View model for a tab that lists the user's collections, opens one to show its assets page by
 * page, and lets the user select a whole collection at once. Initialize and every return to the
 * list call RefreshCollections, which fetches collections through GetCollectionsAsync, builds one
 * channel node per collection, and shows them in ChannelNodes. OpenCollection adds a breadcrumb
 * entry to CollectionsPathNodes, loads the first page of assets, and sets SelectedCollection;
 * DoLoadNextPageCommandExecuted appends later pages. ReturnToCollectionsAsync rebuilds the
 * collection list, resets or trims the breadcrumb, and clears SelectedCollection. CollectionModels
 * and CollectionNodes are kept index-aligned, and the flags IsReturningToCollection,
 * IsSelectingCollection and SelectEntireCollection change how the shared refresh path behaves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;
using PagingParam = Lannolia.OutlookDesktopAddIn.Infrastructure.PagingParam;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels
{
    /// <summary>
    /// Extends the paged tab base: ChannelNodes holds either the collection list (at the root) or
    /// the assets of the opened collection, and which one is shown follows from SelectedCollection
    /// and the breadcrumb depth.
    /// </summary>
    public class CollectionsTabViewModel : PageableTabViewModel
    {
        /// <summary>
        /// Page size for every asset request made when opening a collection or loading its next
        /// page.
        /// </summary>
        private const int CollectionsPageSize = 50;

        /// <summary>
        /// Holds the last non-empty result of GetMyCollectionsAsync, so GetCollectionsAsync can
        /// fall back to it when a later fetch returns null or nothing; emptied in Cleanup.
        /// </summary>
        private readonly List<CollectionModel> _collectionsCache = new List<CollectionModel>();
        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private readonly IBrowserService _browserService;

        /// <summary>
        /// Index i here must match CollectionNodes[i], because thumbnails are loaded and copied
        /// between the two lists by position.
        /// </summary>
        private List<CollectionModel> _collectionModels;
        private bool _isCollectionSelected;
        private bool _isSelectEntireCollectionEnabled;
        private int _selectedCollectionItemsCount;
        private string _selectedCollectionName;
        private CollectionModel _selectedCollection;
        private ChannelNodeItemViewModel _selectedNodeItem;
        private ObservableCollection<NodeIdTitleModel> _collectionsPathNodes;

        public CollectionsTabViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            ISelectionTrackingService selectionTrackingService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ILoggerService loggerService,
            IPerformanceCounterService performanceCounterService,
            ITelemetryService telemetryService,
            IBrowserService browserService) : base(lannoliaApiLogicService, selectionTrackingService, loggerService, performanceCounterService, telemetryService)
        {
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            _browserService = browserService;

            // The breadcrumb starts with one root entry whose NodeId is unset; a count of 1 means
            // the list view and 2 means one collection is open, which OpenedEmptyCollection relies
            // on.
            CollectionsPathNodes = new ObservableCollection<NodeIdTitleModel>
            {
                new NodeIdTitleModel
                {
                    Title = Resources.Collections
                }
            };

            // Open is allowed only while no collection is open and the target collection is not
            // checked.
            OpenCollectionCommand = new RelayCommand<string>(OpenCollectionCommandExecuted, OpenCollectionCommandCanExecute);

            ReturnToCollectionsCommand = new RelayCommand<string>(
                    ReturnToCollectionsCommandExecuted,
                    ReturnToCollectionsCommandCanExecute);

            SelectEntireCollectionCommand = new RelayCommand(
                    SelectEntireCollectionCommandExecuted);

            OpenCollectionsLinkCommand = new RelayCommand(OpenCollectionsLinkCommandExecuted);

            // Each checkbox message for a collection clears any individual selections of that
            // collection's assets.
            Messenger.Default.Register<CheckboxCheckedMessage>(this, CheckboxCheckedMessageHandler);
        }

        public List<CollectionModel> CollectionModels
        {
            get => _collectionModels; set
            {
                // UserHasNoCollections is computed from this list, so its binding is refreshed on
                // every assignment.
                Set(ref _collectionModels, value);
                RaisePropertyChanged(() => UserHasNoCollections);
            }
        }

        public CollectionModel SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                // Setting null resets the derived values to false, 0 and an empty name, so
                // SelectedCollectionName is blanked as well.
                Set(ref _selectedCollection, value);
                IsCollectionSelected = value != null;
                SelectedCollectionItemsCount = value?.ItemsCount ?? 0;
                SelectedCollectionName = value?.Name ?? string.Empty;
            }
        }

        public bool IsCollectionSelected
        {
            get => _isCollectionSelected; set => Set(ref _isCollectionSelected, value);
        }

        /// <summary>
        /// True for a null or empty list, but only once the spinner is hidden, so "no collections"
        /// is not shown while a load is still in progress.
        /// </summary>
        public bool UserHasNoCollections =>
            ((CollectionModels != null && CollectionModels.Count == 0) || CollectionModels == null) &&
            !IsSpinnerVisible;

        /// <summary>
        /// True if the collection page is currently open, and the collection is empty
        /// </summary>
        public bool OpenedEmptyCollection =>
            CollectionsPathNodes.Count == 2 &&
            IsChannelNodesEmpty &&
            IsCollectionSelected;

        /// <summary>
        /// Turned on by OpenCollection and by page loads when at least one loaded asset is
        /// shareable, not archived and not expired.
        /// </summary>
        public bool IsSelectEntireCollectionEnabled
        {
            get => _isSelectEntireCollectionEnabled; set => Set(ref _isSelectEntireCollectionEnabled, value);
        }

        public ObservableCollection<NodeIdTitleModel> CollectionsPathNodes
        {
            get => _collectionsPathNodes; set
            {
                // OpenedEmptyCollection depends on the breadcrumb count, so its binding is
                // refreshed whenever the path collection is replaced.
                Set(ref _collectionsPathNodes, value);
                RaisePropertyChanged(() => OpenedEmptyCollection);
            }
        }

        /// <summary>
        /// At the root the count is 1, so the index is -1 and ElementAtOrDefault gives null; with
        /// two entries it returns the root entry.
        /// </summary>
        public NodeIdTitleModel PenultimatePathNode => CollectionsPathNodes.ElementAtOrDefault(CollectionsPathNodes.Count - 2);

        public NodeIdTitleModel LastPathNode => CollectionsPathNodes.LastOrDefault();

        public ICommand OpenCollectionCommand { get; }

        public ICommand ReturnToCollectionsCommand { get; }

        public ICommand SelectEntireCollectionCommand { get; }

        public ICommand OpenCollectionsLinkCommand { get; }

        /// <summary>
        /// Filled only at the list view; while a collection is open, the result is empty.
        /// </summary>
        public IList<CollectionModel> CheckedCollections
        {
            get
            {
                var checkedCollections = new List<CollectionModel>();
                if (SelectedCollection == null)
                {
                    var checkedChannelNodes = ChannelNodes
                        .Select(x => x.ChannelNode)
                        .Where(x => x.IsChecked == true)
                        .ToList();

                    // Each checked node must have a model with the same Id in CollectionModels,
                    // because First throws when none matches.
                    checkedCollections.AddRange(checkedChannelNodes.Select(channelNode => CollectionModels.First(x => x.Id == channelNode.NodeId)));
                }
                return checkedCollections;
            }
        }

        public int SelectedCollectionItemsCount
        {
            get => _selectedCollectionItemsCount; set => Set(ref _selectedCollectionItemsCount, value);
        }

        public string SelectedCollectionName
        {
            get => _selectedCollectionName; set => Set(ref _selectedCollectionName, value);
        }

        public ChannelNodeItemViewModel SelectedNodeItem
        {
            get => _selectedNodeItem; set => Set(ref _selectedNodeItem, value);
        }

        /// <summary>
        /// Overridden only so that OpenedEmptyCollection is re-evaluated whenever the node list is
        /// replaced.
        /// </summary>
        public override ObservableCollection<ChannelNodeItemViewModel> ChannelNodes
        {
            get => base.ChannelNodes;
            set
            {
                base.ChannelNodes = value;
                RaisePropertyChanged(() => OpenedEmptyCollection);
            }
        }

        /// <summary>
        /// Set by the select-entire command; when true, ReturnToCollectionOrFolder resets to the
        /// root instead of trimming the breadcrumb.
        /// </summary>
        public bool SelectEntireCollection { get; set; }

        /// <summary>
        /// True only while SelectEntireCollectionCommandExecuted runs; GetCollectionsAsync then
        /// updates counts on the existing models instead of replacing the list.
        /// </summary>
        public bool IsSelectingCollection { get; set; }

        /// <summary>
        /// Guards against re-entering ReturnToCollectionsAsync and makes Initialize skip its load.
        /// </summary>
        public bool IsReturningToCollection { get; set; }

        /// <summary>
        /// During a return, the early return still runs the finally block but skips the events
        /// after it, so the performance event is not stopped and UserHasNoCollections is not
        /// raised.
        /// </summary>
        public override async Task Initialize(CancellationToken token)
        {
            _performanceCounterService.StartEvent("Load collections tab");
            try
            {
                IsSpinnerVisible = true;
                IsInitializing = true;
                if (IsReturningToCollection)
                {
                    return;
                }

                // Fills ChannelNodes with the collection list before the base initialization, and
                // stops if cancellation was requested meanwhile.
                await RefreshCollections(token);
                token.ThrowIfCancellationRequested();

                await base.Initialize(token);
                // Keeps a snapshot of the root list; later refreshes reuse it and copy its
                // thumbnails by index.
                CollectionNodes = ChannelNodes.ToList();
            }
            finally
            {
                IsInitializing = false;
                IsSpinnerVisible = false;
            }

            // Raised after the spinner is hidden, because UserHasNoCollections returns false while
            // the spinner is visible.
            RaisePropertyChanged(() => UserHasNoCollections);
            _performanceCounterService.StopAndLogEvent("Load collections tab");
        }

        public List<ChannelNodeItemViewModel> CollectionNodes { get; set; }

        /// <summary>
        /// The asset list is emptied first, so a null or blank id leaves an empty list and does not
        /// change the breadcrumb.
        /// </summary>
        public async Task OpenCollection(string collectionId)
        {
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();

            if (string.IsNullOrWhiteSpace(collectionId))
            {
                return;
            }

            // The breadcrumb is extended only when the id resolves to a node; the path properties
            // are raised by hand because Add does not call the CollectionsPathNodes setter.
            var newPathNode = await GetNewPathNode(collectionId);
            if (newPathNode != null)
            {
                CollectionsPathNodes.Add(newPathNode);
                RaisePropertyChanged(() => PenultimatePathNode);
                RaisePropertyChanged(() => LastPathNode);
            }

            _performanceCounterService.RestartEvent("Open collection");
            // Paging restarts, so the first request below uses the page number from this reset.
            ResetPagings();

            // Single throws unless exactly one loaded collection has this id.
            var collection = CollectionModels.Single(x => x.Id == collectionId);
            SelectedCollection = collection;
            // Emptied because GetNodesForSelectedCollectionAsync appends each fetched page to
            // CollectionItems, and old items would otherwise be counted twice.
            SelectedCollection.CollectionItems.Clear();

            // Here we are also rendering the images for the assets in the collection
            IsSpinnerVisible = true;
            var channelNodes = await GetNodesForSelectedCollectionAsync(
                collection,
                CancellationToken.None,
                new PagingParam((uint)LastLoadedPage, CollectionsPageSize));

            IsSpinnerVisible = false;
            LoadImagesForChannelNodes(channelNodes);
            ChannelNodes.AddRange(channelNodes);
            IsSelectEntireCollectionEnabled = ChannelNodes.Any(x => x.ChannelNode.IsShareable && !x.ChannelNode.IsArchived && !x.IsExpired);
            RaisePropertyChanged(() => OpenedEmptyCollection);
            _performanceCounterService.StopAndLogEvent("Open collection");

            // Without network connectivity, the opened view is immediately replaced by the
            // collection list again.
            if (!_lannoliaApiLogicService.ApiService.IsNetworkConnectivityAvailable)
            {
                await ReturnToCollectionsAsync(SelectedCollection.Id);
            }
        }

        /// <summary>
        /// Clears the cache and the node list, stops listening for checkbox messages, and sets an
        /// empty model list (which raises UserHasNoCollections) before the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            _collectionsCache.Clear();
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();

            Messenger.Default.Unregister<CheckboxCheckedMessage>(this, ScopeId);

            CollectionModels = new List<CollectionModel>();

            base.Cleanup();
        }

        public bool CollectionsAreChanged { get; set; }

        /// <summary>
        /// Passes a null id, so it acts only when the last breadcrumb entry has a NodeId, that is,
        /// when a collection is open; at the root nothing happens.
        /// </summary>
        public override void GoBack()
        {
            if (ReturnToCollectionsCommandCanExecute(null))
            {
                ReturnToCollectionsCommand.Execute(null);
            }
        }

        /// <summary>
        /// Appends the next page and reports whether ChannelNodes now holds
        /// SelectedCollection.ItemsCount nodes. For example, with 120 items and full pages, the
        /// counts go 50, 100, 120, and only the third call returns true.
        /// </summary>
        protected override async Task<bool> DoLoadNextPageCommandExecuted(int pageNumber)
        {
            var channelNodes = await GetNodesForSelectedCollectionAsync(
                SelectedCollection,
                CancellationToken.None,
                new PagingParam((uint)LastLoadedPage, CollectionsPageSize));

            ChannelNodes.AddRange(channelNodes);
            IsSelectEntireCollectionEnabled = ChannelNodes.Any(x => x.ChannelNode.IsShareable && !x.ChannelNode.IsArchived && !x.IsExpired);
            LoadImagesForChannelNodes(channelNodes);
            return ChannelNodes.Count == SelectedCollection.ItemsCount;
        }

        /// <summary>
        /// Checks if we have gotten new collections from the API so
        ///     that we refresh the CollectionNodes and load data for these channelNodes
        /// </summary>
        private async Task RefreshCollections(CancellationToken token, string collectionId = null)
        {
            // Cleared first so that GetNewPathNode and the later steps treat the view as the
            // collection list.
            IsCollectionSelected = false;
            // When the fetch brought data, nodes are rebuilt with their images and the first
            // thumbnails of each collection are loaded; UpdateSelectedCollections then builds the
            // nodes again, reusing those thumbnails by index.
            if (await CollectionAreChanged())
            {
                var collectionChannelNodes = await SetChannelNodesToCollectionsAsync(CollectionModels);
                token.ThrowIfCancellationRequested();
                await LoadFirstAssetsForCollections(collectionChannelNodes);
                CollectionNodes = collectionChannelNodes;
                UpdateSelectedCollections(collectionId);
            }
            else
            {
                // this functionality should  be in the if, but it is outside because we are not using the api architecture in return to collections, so the navigation doesn't work as expected
                if (IsReturningToCollection)
                {
                    // Only during a return is the breadcrumb reset or trimmed here, before the
                    // selection marks are rebuilt.
                    ReturnToCollectionOrFolder(collectionId, CollectionNodes);
                }

                UpdateSelectedCollections(collectionId);
            }

            // Both branches end by showing CollectionNodes as the visible list.
            UpdateChannelNodes(CollectionNodes);
        }

        private void UpdateChannelNodes(List<ChannelNodeItemViewModel> channelNodes)
        {
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>(channelNodes);
        }

        /// <summary>
        /// Relies on channelNodes[i] and CollectionModels[i] describing the same collection. The
        /// first pass starts one image load for each leading item of every collection and awaits
        /// them together. The second pass calls LoadImage again for the same items to collect the
        /// local paths.
        /// </summary>
        private async Task LoadFirstAssetsForCollections(List<ChannelNodeItemViewModel> channelNodes)
        {
            var tasks = new List<Task<string>>();
            for (int i = 0; i < channelNodes.Count; i++)
            {
                // Load 4 assets of each collection concurrently
                foreach (var collectionItem in CollectionModels[i].CollectionItems.Take(Consts.AmountOfCollectionItemsToPreLoad))
                {
                    tasks.Add(LoadImage(collectionItem.AssetPreviewUrl, collectionItem.Name));
                }
            }

            await Task.WhenAll(tasks.ToArray());

            for (var i = 0; i < channelNodes.Count; i++)
            {
                var channelNode = channelNodes[i];
                var localImages = new List<string>();

                foreach (var item in CollectionModels[i].CollectionItems.Take(Consts.AmountOfCollectionItemsToPreLoad))
                {
                    // Call the collection again which load the cached image from `tasks` captured above
                    var localImage = await LoadImage(item.AssetPreviewUrl, item.Name);

                    // An empty string from LoadImage is treated as a failed load, and the item's
                    // default icon URL is used instead.
                    if (localImage == string.Empty)
                    {
                        localImages.Add(item.GetDefaultIconUrl());
                    }
                    else
                    {
                        localImages.Add(localImage);
                    }
                }

                channelNode.CollectionThumbnailUrls = localImages;
            }
        }

        /// <summary>
        /// CollectionsAreChanged is set true up front and is reset to false only when the API
        /// returns nothing and the cache answers instead.
        /// </summary>
        private async Task<List<CollectionModel>> GetCollectionsAsync(CancellationToken token)
        {
            CollectionsAreChanged = true;

            var collections = await _lannoliaApiLogicService.GetMyCollectionsAsync(token);
            // While a whole collection is being selected, the existing model with the same name
            // gets the fresh ItemsUpdatedAt and ItemsCount. SelectedCollectionName was restored by
            // GetRestItemsForCollectionAsync for this purpose.
            if (IsSelectingCollection)
            {
                var updatedCollection = collections.FirstOrDefault(x => x.Name.Equals(SelectedCollectionName));
                if (updatedCollection != null)
                {
                    foreach (var collectionModel in CollectionModels)
                    {
                        if (collectionModel.Name.Equals(SelectedCollectionName))
                        {
                            collectionModel.ItemsUpdatedAt = updatedCollection.ItemsUpdatedAt;
                            collectionModel.ItemsCount = updatedCollection.ItemsCount;
                        }
                    }
                }
            }

            if (collections != null && collections.Count > 0)
            {
                _collectionsCache.Clear();
                _collectionsCache.AddRange(collections);
                // The list is replaced unless a selection is running and models already exist; in
                // that case the current instances are kept.
                if (CollectionModels == null || !IsSelectingCollection)
                {
                    CollectionModels = collections;
                }

                // Right after a replacement, every id is already present, so this adds something
                // only when the existing list was kept.
                var newCollections = collections.Where(x => CollectionModels.All(y => y.Id != x.Id)).ToList();

                // If the user has new Lannolia Collections, then add them
                if (newCollections.Count > 0)
                {
                    CollectionModels.AddRange(newCollections);
                }

                return collections;
            }

            // Falls back to the last non-empty result and marks the data as unchanged; when there
            // is no cache either, an empty list is returned and the flag stays true.
            if (_collectionsCache != null && _collectionsCache.Count > 0)
            {
                CollectionsAreChanged = false;
                return _collectionsCache;
            }

            return new List<CollectionModel>();
        }

        private async void OpenCollectionCommandExecuted(string collectionId)
        {
            await OpenCollection(collectionId);
        }

        /// <summary>
        /// Loads the rest of the items from a collection (the first items are already loaded)
        /// </summary>
        private async Task GetRestItemsForCollectionAsync(CollectionModel collection, CancellationToken token, bool showSpinner = false)
        {
            // The number of items already held (0 when the list is null) is passed as the paging
            // start, so the fetched assets are appended after them.
            var offset = collection.CollectionItems?.Count ?? 0;

            IsSpinnerVisible = showSpinner;
            try
            {
                var assets = await _lannoliaApiLogicService.GetCollectionAssetsAsync(
                    collection.Id,
                    token,
                    new PagingParam(offset, 0));
                token.ThrowIfCancellationRequested();
                collection.CollectionItems?.AddRange(assets);

                // Because when clicking the back button and choosing a collection folder with more than 50 assets
                // causes the entire collection to be selected by default, this ensures that nothing is accidentally selected
                SelectedCollectionName = collection.Name;
            }
            finally
            {
                IsSpinnerVisible = false;
            }
        }

        private async void ReturnToCollectionsCommandExecuted(string collectionId)
        {
            await ReturnToCollectionsAsync(collectionId);
        }

        /// <summary>
        /// Returns without doing anything during another return or during Initialize; otherwise it
        /// refreshes with the given breadcrumb id and resets the path to the root.
        /// </summary>
        private async Task ReturnToCollectionsAsync(string collectionId)
        {
            IsSpinnerVisible = true;
            if (IsReturningToCollection || IsInitializing)
            {
                return;
            }

            IsReturningToCollection = true;

            await RefreshCollections(CancellationToken.None, collectionId);

            ReturnToCollections();

            IsReturningToCollection = false;
            IsSpinnerVisible = false;
            // Cleared last, so MarkLastSelectedCollection, run inside RefreshCollections, still
            // sees which collection was open.
            SelectedCollection = null;
        }

        /// <summary>
        /// With a breadcrumb id and no whole-collection selection, the path is trimmed after that
        /// entry; otherwise it resets to the root.
        /// </summary>
        private void ReturnToCollectionOrFolder(string collectionId, List<ChannelNodeItemViewModel> collectionChannelNodes)
        {
            if (!SelectEntireCollection && string.IsNullOrWhiteSpace(collectionId) == false)
            {
                ReturnToFolderInTheMiddleOfPath(collectionId);
            }
            else
            {
                ReturnToCollections();
            }

            var selectedNodeItem = MarkLastSelectedCollection(collectionId, collectionChannelNodes);
            if (selectedNodeItem == null)
            {
                return;
            }

            // Check-status changes are switched off on every node while SelectedNodeItem is
            // assigned, and switched back on afterwards.
            collectionChannelNodes.ForEach(x => x.IsEnabledCheckStatusChange = false);
            SelectedNodeItem = selectedNodeItem;
            collectionChannelNodes.ForEach(x => x.IsEnabledCheckStatusChange = true);
        }

        /// <summary>
        /// Rebuilds the nodes without reloading images, taking thumbnails from the current
        /// CollectionNodes by index, and then applies the selection marks.
        /// </summary>
        private void UpdateSelectedCollections(string collectionId)
        {
            var channelNodes = SetChannelNodesToCollectionsWithoutImageUpdate(CollectionModels);
            CollectionNodes = channelNodes;
            MarkLastSelectedCollection(collectionId, channelNodes);
        }

        /// <summary>
        /// collectionIsChecked is read from the current ChannelNodes, that is, the assets of the
        /// collection being left, before the list is replaced.
        /// </summary>
        private ChannelNodeItemViewModel MarkLastSelectedCollection(string collectionId,
            List<ChannelNodeItemViewModel> channelNodes)
        {
            var selectedCollection = SelectedCollection;

            var collectionIsChecked = ChannelNodes.Any(i => i.IsChecked == true);

            // if no collection has been opened yet
            if (selectedCollection == null)
            {
                // Matches a node that is checked or partly checked (null) and has the given id;
                // that node is flagged as the last selected one and the list is shown.
                var lastSelectedItem = channelNodes.FirstOrDefault(i =>
                    (i.IsChecked == true || i.IsChecked == null) && i.ChannelNode.NodeId == collectionId);
                if (lastSelectedItem != null)
                {
                    lastSelectedItem.ChannelNode.IsLastSelected = true;
                }

                UpdateChannelNodes(channelNodes);

                return null;
            }

            var selectedItem = channelNodes.FirstOrDefault(x => x.ChannelNode.NodeId == selectedCollection.Id);
            if (selectedItem != null)
            {
                selectedItem.IsReturningToCollection = true;
                // If any asset was checked, the collection shows as partly checked (null) and last
                // selected; otherwise it is unchecked. For example, leaving a collection with 2 of
                // its 10 assets checked gives IsChecked null and IsLastSelected true.
                selectedItem.IsChecked = collectionIsChecked ? (bool?)null : false;
                selectedItem.ChannelNode.IsLastSelected = collectionIsChecked;
            }

            return selectedItem;
        }

        private async Task<bool> CollectionAreChanged()
        {
            IsSpinnerVisible = true;

            await GetCollectionsAsync(CancellationToken.None);
            // Also true before the first build, when CollectionNodes is still null. Since
            // GetCollectionsAsync sets the flag on every non-empty fetch, only a cache fallback or
            // an empty result without a cache gives false.
            return CollectionsAreChanged || CollectionNodes == null;
        }

        /// <summary>
        /// Whole-collection selection: loads all remaining assets, registers the collection itself
        /// as selected, deselects its individual assets, and returns to the list with that
        /// collection marked.
        /// </summary>
        private async void SelectEntireCollectionCommandExecuted()
        {
            SelectEntireCollection = true;
            IsSelectingCollection = true;

            try
            {
                // load the items before it can be added to the channelModel and count the items
                var collection = SelectedCollection;
                // Cleared before the return, so MarkLastSelectedCollection takes its "no
                // collection opened" branch and finds the collection's node by id among checked
                // nodes.
                SelectedCollection = null;
                await GetRestItemsForCollectionAsync(collection, CancellationToken.None, true);
                string collectionId = collection.Id;

                var collectionNode = GetChannelNodeItemViewModel(collection, true);
                _selectionTrackingService.ItemSelected(collectionNode, true);

                RemoveSelectionFromChildItems(collection);

                // Computed from the asset nodes that are still shown, before
                // ReturnToCollectionsAsync replaces them with the collection list.
                bool isAnyNonShareableAssetsInsideCollection =
                    ChannelNodes.Any(x => !x.ChannelNode.IsShareable || x.IsExpired || x.ChannelNode.AssetId == null);

                await ReturnToCollectionsAsync(collectionId);

                // The alert flag is set on the new node built for the collection during the
                // return; nothing happens if it is missing.
                var node = ChannelNodes.FirstOrDefault(x => x.ChannelNode.NodeId == collectionId);
                if (node != null)
                {
                    node.IsShowAlertAboutNonShareableItemsInsideCollection = isAnyNonShareableAssetsInsideCollection;
                }
            }
            finally
            {
                IsSelectingCollection = false;
            }
        }

        /// <summary>
        /// When a user clicks on the root text at the top of the screen when the id is null
        /// </summary>
        private void ReturnToCollections()
        {
            // The breadcrumb is replaced with a new one-entry collection; its setter refreshes
            // OpenedEmptyCollection, and the path properties are raised here.
            CollectionsPathNodes = new ObservableCollection<NodeIdTitleModel>
            {
                new NodeIdTitleModel
                {
                    Title = Resources.Collections
                }
            };
            RaisePropertyChanged(() => PenultimatePathNode);
            RaisePropertyChanged(() => LastPathNode);
            RaisePropertyChanged(() => OpenedEmptyCollection);
        }

        /// <summary>
        /// When a user clicks on an id in the middle of the path hierarchy
        /// </summary>
        private void ReturnToFolderInTheMiddleOfPath(string collectionId)
        {
            // The asset list is cleared even when no breadcrumb entry has this id; in that case
            // the path stays unchanged.
            ChannelNodes.Clear();
            var node = CollectionsPathNodes.FirstOrDefault(x => x.NodeId == collectionId);
            if (node != null)
            {
                CollectionsPathNodes.RemoveAllAfterItem(node);
                RaisePropertyChanged(() => PenultimatePathNode);
                RaisePropertyChanged(() => LastPathNode);
                LoadImagesForChannelNodes(ChannelNodes);
            }
        }

        private bool ReturnToCollectionsCommandCanExecute(string collectionId)
        {
            // Blocks a return to the entry that is already last. At the root, a null id equals the
            // root's unset NodeId, so the command is disabled there.
            return CollectionsPathNodes.LastOrDefault()?.NodeId != collectionId;
        }

        private bool OpenCollectionCommandCanExecute(string collectionId)
        {
            return SelectedCollection == null &&
                   CheckedCollections.All(x => x.Id != collectionId);
        }

        /// <summary>
        /// Builds fresh collection nodes, loading their images, and returns the node with the given
        /// id as the new breadcrumb entry. If a collection is already selected, the entry is taken
        /// from ChannelNodes instead; no match gives null.
        /// </summary>
        private async Task<NodeIdTitleModel> GetNewPathNode(string nodeId)
        {
            var newCollectionChannelNodes = await SetChannelNodesToCollectionsAsync(CollectionModels);
            return IsCollectionSelected
                ? ChannelNodes.Select(x => x.ChannelNode).FirstOrDefault(x => x.NodeId == nodeId)
                : newCollectionChannelNodes.Select(x => x.ChannelNode).FirstOrDefault(x => x.NodeId == nodeId);
        }

        // Remove all selections of that collection's assets
        private void RemoveSelectionFromChildItems(CollectionModel collectionModel)
        {
            // A null model or item list is ignored; only items the tracking service reports as
            // selected are deselected.
            if (collectionModel?.CollectionItems == null)
            {
                return;
            }

            foreach (var item in collectionModel.CollectionItems)
            {
                if (_selectionTrackingService.IsSelected(item))
                {
                    _selectionTrackingService.ItemDeselected(item);
                }
            }
        }

        /// <summary>
        /// Creates one node per collection, in the same order and with its current selection state,
        /// starts each node's image load, and awaits the loads with at most 4 running concurrently.
        /// </summary>
        private async Task<List<ChannelNodeItemViewModel>> SetChannelNodesToCollectionsAsync(List<CollectionModel> collections)
        {
            var newChannelNodes = new List<ChannelNodeItemViewModel>();
            if (collections != null)
            {
                // Load all collections concurrently, for multiple collections
                // each one ends up taking sometimes up to 5000ms
                // parallelizing fixes that

                List<Task> loadingImages = new List<Task>();
                foreach (var collection in collections)
                {
                    var isSelected = _selectionTrackingService.IsSelected(collection);
                    var channelNode = GetChannelNodeItemViewModel(collection, isSelected);
                    newChannelNodes.Add(channelNode);
                    loadingImages.Add(LoadImageForChannelNode(channelNode));
                }

                var timer = Stopwatch.StartNew();
                await loadingImages.ForEachAsyncConcurrent(async t => await t, 4);
                timer.Stop();
            }

            return newChannelNodes;
        }

        /// <summary>
        /// Every index of collections must also exist in CollectionNodes, because thumbnails are
        /// copied by position.
        /// </summary>
        private List<ChannelNodeItemViewModel> SetChannelNodesToCollectionsWithoutImageUpdate(List<CollectionModel> collections)
        {
            var newChannelNodes = new List<ChannelNodeItemViewModel>();
            if (collections != null)
            {
                for (int i = 0; i < collections.Count; i++)
                {
                    var collection = collections[i];
                    var isSelected = _selectionTrackingService.IsSelected(collection);
                    var channelNode = GetChannelNodeItemViewModel(collection, isSelected);
                    channelNode.CollectionThumbnailUrls = CollectionNodes[i].CollectionThumbnailUrls;
                    newChannelNodes.Add(channelNode);
                }
            }

            return newChannelNodes;
        }

        /// <summary>
        /// Converts the model with the given check state and wraps it through the factory.
        /// </summary>
        private ChannelNodeItemViewModel GetChannelNodeItemViewModel(CollectionModel collection, bool? isCollectionSelected)
        {
            return _channelNodeItemViewModelFactory.Create(collection.Convert(isCollectionSelected));
        }

        private async Task<List<ChannelNodeItemViewModel>> GetNodesForSelectedCollectionAsync(
            CollectionModel collection,
            CancellationToken token,
            PagingParam pagingParam = default(PagingParam))
        {
            var assets = await _lannoliaApiLogicService.GetCollectionAssetsAsync(
                collection.Id,
                token,
                pagingParam);

            // A null response gives an empty page and leaves CollectionItems untouched.
            if (assets == null)
            {
                return new List<ChannelNodeItemViewModel>();
            }

            token.ThrowIfCancellationRequested();

            var channelNodeItems = new List<ChannelNodeItemViewModel>();
            var filteredAssets = assets;
            // All fetched assets are added to CollectionItems before filtering, so the model holds
            // even assets that produce no node.
            collection.CollectionItems.AddRange(filteredAssets);

            // When the page contains locked pages, only the items returned by
            // GetItemsWithLockPages become nodes.
            if (filteredAssets.HasLockedPages())
            {
                filteredAssets = filteredAssets.GetItemsWithLockPages();
            }

            foreach (var item in filteredAssets)
            {
                token.ThrowIfCancellationRequested();

                var isSelected = _selectionTrackingService.IsSelected(item);
                // Each asset node carries the collection id and its current selection state.
                var channelNode = _channelNodeItemViewModelFactory.Create(item.Convert(collection.Id, isSelected));

                channelNodeItems.Add(channelNode);
            }

            return channelNodeItems;
        }

        /// <summary>
        /// Opens a fixed help page through the browser service.
        /// </summary>
        private void OpenCollectionsLinkCommandExecuted()
        {
            _browserService.OpenBrowser("https://help.example/hc/en-us/articles/211958269");
        }

        private void CheckboxCheckedMessageHandler(CheckboxCheckedMessage checkboxCheckedMessage)
        {
            // Messages that arrive during a return are ignored, so that flow leaves asset
            // selections untouched.
            if (IsReturningToCollection)
            {
                return;
            }

            // Remove all selections of that collection's assets
            var collectionModel = CollectionModels?.FirstOrDefault(i => i.Id == checkboxCheckedMessage.Id);
            RemoveSelectionFromChildItems(collectionModel);
        }
    }
}
