/*
 * Presents the channel browser of a tab: it loads the user's channels, lets the user open a
 * channel and step into folders, smart folders and albums, and keeps a breadcrumb path of the
 * nodes opened so far. Opening a node goes through OpenFolder, which loads the first page of child
 * nodes, appends to PathNodes and sets the IsInside flags. ReturnToFolderCommand trims that path
 * or clears it back to the channel list. PathNodes, VisiblePathNodes, ChannelNodes and the spinner
 * flag are shared state, and most setters re-raise the derived IsEmpty and EmptyMessage values.
 * Template channels are not browsed; they open in a modal web viewer instead.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Polly;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Caching;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;
using Lannolia.OutlookDesktopAddIn.WpfControls.Experiences;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ChannelNodeModel = Lannolia.OutlookDesktopAddIn.Infrastructure.Models.ChannelNodeModel;
using Resources = Lannolia.OutlookDesktopAddIn.Properties.Resources;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels
{
    public class ChannelTabViewModel : PageableTabViewModel, IDisposable
    {
        /// <summary>
        /// Holds child-node lists keyed by node id; the photo album preview lookup reads from it.
        /// It is emptied on Initialize, on Cleanup and when network connectivity comes back.
        /// </summary>
        private readonly CacheManager<string, List<ChannelNode>> _cacheManager = new CacheManager<string, List<ChannelNode>>();
        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private ObservableCollection<ChannelModel> _nonHiddenChannels;
        private ObservableCollection<ChannelModel> _allChannels;
        private ObservableCollection<NodeIdTitleModel> _pathNodes;
        private ObservableCollection<NodeIdTitleModel> _visiblePathNodes;
        private bool _isInsideFolder;
        private bool _isInsideAlbum;
        private bool _isInsideSmartFolder;
        private bool _isPersonalContentAllowed;
        /// <summary>
        /// Set while an experience viewer is being opened or shown, so a second template channel
        /// cannot open on top of it; cleared when the dialog closes or the open attempt ends.
        /// </summary>
        private bool _experienceChannelIsOpening;
        private ChannelModel _selectedChannel;
        private ExperienceChannelViewer _experienceChannelViewer;

        /// <summary>
        /// Leaves the services, commands and collections unset, so members that touch them cannot
        /// be used on an instance built this way.
        /// </summary>
        public ChannelTabViewModel()
        {
        }

        public ChannelTabViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            ISelectionTrackingService selectionTrackingService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ILoggerService loggerService,
            IPerformanceCounterService performanceCounterService,
            IExperienceChannelViewerViewModel experienceChannelViewer,
            ITelemetryService telemetryService) : base(
                lannoliaApiLogicService,
                selectionTrackingService,
                loggerService,
                performanceCounterService,
                telemetryService)
        {
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            // Personal content starts allowed, and the collections start empty so bindings and
            // Count checks see an empty list rather than null.
            ExperienceChannelViewer = experienceChannelViewer;
            IsPersonalContentAllowed = true;
            NonHiddenChannels = new ObservableCollection<ChannelModel>();
            PathNodes = new ObservableCollection<NodeIdTitleModel>();
            OpenFolderCommand = new RelayCommand<string>(OpenFolderCommandExecuted, OpenFolderCommandCanExecute);
            ReturnToFolderCommand = new RelayCommand<string>(ReturnToFolderCommandExecuted, ReturnToFolderCommandCanExecute);
            // The same two message registrations are repeated in RegisterEventHandlers, because
            // Cleanup unregisters them and a later re-registration has to restore them.
            ShouldNotifyChangesInPathNodes = true;
            Messenger.Default.Register<InvalidUrlFormatMessage>(
                this,
                ScopeId,
                arg => ErrorMessage = new ErrorMessage(Resources.CannotOpenLink));
            Messenger.Default.Register<ValidUrlFormatMessage>(
                this,
                ScopeId,
                arg => ErrorMessage = null);

            // This subscription is undone only in Dispose, not in Cleanup.
            _lannoliaApiLogicService.ApiService.NetworkConnectivityRestored += NetworkConnectivityRestoredEventHandler;
        }

        public IExperienceChannelViewerViewModel ExperienceChannelViewer { get; set; }

        public bool IsPersonalContentAllowed
        {
            get => _isPersonalContentAllowed;
            set => Set(ref _isPersonalContentAllowed, value);
        }

        public ICommand OpenFolderCommand { get; }

        public ICommand ReturnToFolderCommand { get; }

        public ObservableCollection<ChannelModel> NonHiddenChannels
        {
            get
            {
                return _nonHiddenChannels;
            }

            set
            {
                Set(ref _nonHiddenChannels, value);
            }
        }

        public ObservableCollection<ChannelModel> AllChannels
        {
            get
            {
                return _allChannels;
            }

            set
            {
                Set(ref _allChannels, value);
            }
        }

        /// <summary>
        /// Derived from SelectedChannel; the SelectedChannel setter raises this property's change
        /// as well.
        /// </summary>
        public bool IsChannelSelected => SelectedChannel != null;

        public ObservableCollection<NodeIdTitleModel> PathNodes
        {
            get
            {
                return _pathNodes;
            }

            // Whether the assignment notifies or not, VisiblePathNodes is always recomputed from
            // the new path for the current TabWidth, and that assignment does notify.
            set
            {
                if (ShouldNotifyChangesInPathNodes)
                {
                    Set(ref _pathNodes, value);
                }
                else
                {
                    _pathNodes = value;
                }

                VisiblePathNodes = _pathNodes.GetVisiblePathNodes(TabWidth);
            }
        }

        public ObservableCollection<NodeIdTitleModel> VisiblePathNodes
        {
            get
            {
                return _visiblePathNodes;
            }

            // AreThreeDotsVisible is computed from both collections, so it is re-raised every time
            // the visible subset is replaced.
            set
            {
                Set(ref _visiblePathNodes, value);
                RaisePropertyChanged(() => AreThreeDotsVisible);
            }
        }

        /// <summary>
        /// True when the path is longer than what fits the tab width, e.g. 5 path nodes with 3
        /// visible shows the ellipsis.
        /// </summary>
        public bool AreThreeDotsVisible => PathNodes.Count > VisiblePathNodes.Count;

        /// <summary>
        /// ElementAtOrDefault returns null for a negative index, so with 0 or 1 path nodes there is
        /// no penultimate node; with [channel, A, B] this is A.
        /// </summary>
        public NodeIdTitleModel PenultimatePathNode => PathNodes.ElementAtOrDefault(PathNodes.Count - 2);

        public NodeIdTitleModel LastPathNode => PathNodes.LastOrDefault();

        public bool IsInsideFolder
        {
            get
            {
                return _isInsideFolder;
            }

            set
            {
                Set(ref _isInsideFolder, value);
                RaiseIsEmptyChanged();
            }
        }

        public bool IsInsideAlbum
        {
            get
            {
                return _isInsideAlbum;
            }

            set
            {
                Set(ref _isInsideAlbum, value);
                RaiseIsEmptyChanged();
            }
        }

        public bool IsInsideSmartFolder
        {
            get
            {
                return _isInsideSmartFolder;
            }

            set
            {
                Set(ref _isInsideSmartFolder, value);
                RaiseIsEmptyChanged();
            }
        }

        public bool WasInsideFolder { get; set; }

        public bool IsSearchAction { get; set; }

        public ChannelModel SelectedChannel
        {
            get { return _selectedChannel; }
            // Raises its change notification even when the same channel is assigned again, and
            // always refreshes IsChannelSelected along with it.
            set
            {
                _selectedChannel = value;
                RaisePropertyChanged(() => SelectedChannel);
                RaisePropertyChanged(() => IsChannelSelected);
            }
        }

        public override bool IsSpinnerVisible
        {
            get => base.IsSpinnerVisible;
            // Every empty-state property checks the spinner, so toggling it must refresh IsEmpty
            // and EmptyMessage.
            set
            {
                base.IsSpinnerVisible = value;
                RaiseIsEmptyChanged();
            }
        }

        public override ObservableCollection<ChannelNodeItemViewModel> ChannelNodes
        {
            get => base.ChannelNodes;
            // Replacing the node collection changes whether the view is empty, so the empty-state
            // properties are re-raised.
            set
            {
                base.ChannelNodes = value;
                RaiseIsEmptyChanged();
            }
        }

        public string EmptyMessage
        {
            // Reading the message also raises UserHasNoChannels, so that binding is refreshed
            // whenever the empty message is re-evaluated. The checks run in order: album first,
            // then folder or smart folder, then channel root, then the generic text.
            get
            {
                RaisePropertyChanged(() => UserHasNoChannels);

                if (IsEmptyAlbum)
                {
                    return Resources.EmptyAlbum;
                }

                if (IsEmptyFolder || IsEmptySmartFolder)
                {
                    return Resources.EmptyFolder;
                }

                if (IsEmptyChannel)
                {
                    var emptyExperienceMessage = Resources.EmptyExperience;
                    // Breaks the channel-empty text onto two lines just after its first period; a
                    // text without a period is returned unchanged.
                    var dotPosition = emptyExperienceMessage.IndexOf('.');
                    return dotPosition == -1 ? emptyExperienceMessage : emptyExperienceMessage.Insert(dotPosition + 1, "\n");
                }

                return Resources.NoContent;
            }
        }

        /// <summary>
        /// A path of exactly one node means the user is at a channel's root, not inside a folder.
        /// </summary>
        public bool IsEmptyChannel => PathNodes.Count == 1 && IsChannelNodesEmpty && IsChannelSelected && !IsSpinnerVisible;

        /// <summary>
        /// With AllChannels null the null-conditional comparison is false, so "no channels" is
        /// shown only after a loaded list turns out empty and the path is empty.
        /// </summary>
        public bool UserHasNoChannels => !PathNodes.Any() && AllChannels?.Count == 0 && !IsSpinnerVisible;

        public bool IsEmptySmartFolder => IsInsideSmartFolder && IsChannelNodesEmpty && IsChannelSelected && !IsSpinnerVisible;

        public bool IsEmptyFolder => IsInsideFolder && IsChannelNodesEmpty && IsChannelSelected && !IsSpinnerVisible;

        /// <summary>
        /// Unlike the other checks this one does not require a selected channel, and a null
        /// ChannelNodes yields false.
        /// </summary>
        public bool IsEmptyAlbum => !IsSpinnerVisible && IsInsideAlbum && ChannelNodes?.Count == 0;

        public bool IsEmpty => IsEmptyChannel || IsEmptyFolder || IsEmptySmartFolder || IsEmptyAlbum;

        /// <remarks>
        /// This is used only to avoid unwanted property changed notification when attachment content is loading
        /// because this properties is dependent from some other properties that changes when attachments are loading.
        /// </remarks>
        public bool ShouldNotifyChangesInPathNodes { get; set; }

        /// <summary>
        /// The spinner stays on for the whole load, and the finally block turns it off and resets
        /// the folder, album and smart folder flags even when the load fails or is cancelled.
        /// </summary>
        public override async Task Initialize(CancellationToken token)
        {
            IsSpinnerVisible = true;
            try
            {
                _performanceCounterService.StartEvent("Load channels tab");
                _cacheManager.Clear();
                var allChannels = await _lannoliaApiLogicService.GetChannelsAsync(token);
                if (allChannels != null)
                {
                    // Personal channels are removed from both lists. AllChannels keeps hidden
                    // channels so lookups by node id still find them, while NonHiddenChannels is
                    // what gets listed and gets images.
                    var allChannelsExceptPersonal = allChannels.ToList().Where(x => !x.IsPersonal).ToList();
                    var nonHiddenChannelsExceptPersonal = allChannelsExceptPersonal.Where(x => !x.IsHidden).ToList();

                    AllChannels = new ObservableCollection<ChannelModel>(allChannelsExceptPersonal);
                    NonHiddenChannels = new ObservableCollection<ChannelModel>(nonHiddenChannelsExceptPersonal);

                    // Starts image loading without awaiting it; the loader is async void and stops
                    // on its own once the view model is cleaned up.
                    LoadImagesForChannels(NonHiddenChannels);
                    VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);

                    // The base initialization runs only when a channel list came back; a null list
                    // skips it and just ends the load.
                    await base.Initialize(token);
                }

                // A cancelled token throws here, before the performance event is stopped, so a
                // cancelled load is not logged as a completed one.
                token.ThrowIfCancellationRequested();
                _performanceCounterService.StopAndLogEvent("Load channels tab");
            }
            finally
            {
                RaisePropertyChanged(() => UserHasNoChannels);
                IsSpinnerVisible = false;
                IsInsideAlbum = false;
                IsInsideFolder = false;
                IsInsideSmartFolder = false;
                _loggerService.Log("Channels loaded", LogLevel.Info);
            }
        }

        /// <summary>
        /// Loads the live binding data for (smart) collections and channels.
        /// Once opened, the channel will be set as selected channel, if results are found the nodes will be set.
        /// </summary>
        public async Task OpenFolder(ChannelNode channelNode)
        {
            // A channel missing from AllChannels leaves the current SelectedChannel in place, and
            // SetPathForChannelNode then builds the path from whatever channel is selected.
            var selectedChannel = AllChannels.FirstOrDefault(x => x.Id == channelNode.Channel.Id);
            if (selectedChannel != null)
            {
                SelectedChannel = selectedChannel;
            }

            // Path building and node loading run at the same time; both are awaited before the
            // result of the load is checked.
            var setPathForChannelNodeTask = SetPathForChannelNode(channelNode);
            var loadNodesTask = LoadNodesAsync(channelNode.Id);
            await Task.WhenAll(setPathForChannelNodeTask, loadNodesTask);
            // LoadNodesAsync returns true whenever it finishes, so this block runs unless the load
            // threw, in which case WhenAll rethrows and the spinner state is left as it was.
            if (loadNodesTask.Result)
            {
                IsInitializing = false;
                IsSpinnerVisible = false;

                RaisePathNodesChanged();
                RaisePropertyChanged(() => IsEmpty);

                LoadImagesForChannelNodes(ChannelNodes);
            }
        }

        public async Task OpenFolderFromSearchTab(string nodeId)
        {
            // Fetches the node by id first, because the search tab only supplies an id while
            // OpenFolder needs the node's channel, level and parent to build the path.
            var foundNode = await _lannoliaApiLogicService.GetChannelNode(nodeId);
            await OpenFolder(foundNode);
        }

        public override void LoadImagesForChannelNodes(IList<ChannelNodeItemViewModel> channelNodes)
        {
            base.LoadImagesForChannelNodes(channelNodes);
            // Album nodes also get a cover taken from their first slide, on top of the images the
            // base class loads.
            LoadImagesForPhotoAlbum(channelNodes);
        }

        /// <summary>
        /// Loads a node's children without adding it to the breadcrumb path or changing the folder
        /// flags. Blank ids are ignored.
        /// </summary>
        public async Task OpenChannelOnly(string nodeId)
        {
            if (string.IsNullOrWhiteSpace(nodeId))
            {
                return;
            }

            var newPathNode = GetNewPathNode(nodeId);
            // A node id not found among the loaded channels leaves SelectedChannel null, because
            // the as-cast yields null.
            if (!IsChannelSelected)
            {
                SelectedChannel = newPathNode as ChannelModel;
            }

            ChannelNodes.Clear();
            IsSpinnerVisible = true;
            if (await LoadNodesAsync(nodeId))
            {
                LoadImagesForChannelNodes(ChannelNodes);
                // The spinner is turned off only on this path; an exception from the load leaves
                // it showing.
                IsSpinnerVisible = false;
            }
        }

        public override async Task RefreshCurrentPath()
        {
            // Reloads the first page of the deepest path node; with an empty path (channel list
            // view) there is nothing to refresh.
            var pathNode = PathNodes.LastOrDefault();
            if (pathNode == null)
            {
                return;
            }

            IsSpinnerVisible = true;

            try
            {
                await LoadNodesAsync(pathNode.NodeId);
            }
            finally
            {
                IsSpinnerVisible = false;
            }
        }

        public override void Cleanup()
        {
            // Collections are replaced with new empty ones rather than cleared, so anything still
            // holding the old instances keeps its own copy.
            _cacheManager.Clear();

            NonHiddenChannels = new ObservableCollection<ChannelModel>();
            AllChannels = new ObservableCollection<ChannelModel>();
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();

            Messenger.Default.Unregister<InvalidUrlFormatMessage>(this, ScopeId);
            Messenger.Default.Unregister<ValidUrlFormatMessage>(this, ScopeId);

            base.Cleanup();
        }

        public override void GoBack()
        {
            // Deeper than the channel root, going back means returning to the penultimate path
            // node, and only when the command allows it. At the root or on the channel list, a
            // null id sends the user back to the channel list.
            if (PathNodes.Count > 1)
            {
                var pathNode = PathNodes[PathNodes.Count - 2];
                if (ReturnToFolderCommandCanExecute(pathNode.NodeId))
                {
                    ReturnToFolderCommand.Execute(pathNode.NodeId);
                }
            }
            else
            {
                ReturnToFolderCommand.Execute(null);
            }
        }

        /// <summary>
        /// Loads the given page of the deepest path node and appends it to ChannelNodes. Returns
        /// false when there is no path, and true when the page held fewer than
        /// Consts.DefaultPageSize items; with a page size of 50, for example, 20 items gives true
        /// and 50 gives false.
        /// </summary>
        protected override async Task<bool> DoLoadNextPageCommandExecuted(int pageNumber)
        {
            try
            {
                if (LastPathNode == null)
                {
                    return false;
                }

                var fetchedResult = await GetChannelNodes(LastPathNode.NodeId, (uint)pageNumber);

                if (ChannelNodes == null)
                {
                    ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();
                }

                // Images for the new page are requested before the items are appended, so each
                // item is already loading when it appears.
                LoadImagesForChannelNodes(fetchedResult);

                ChannelNodes.AddRange(fetchedResult);
                return fetchedResult.Count < Consts.DefaultPageSize;
            }
            finally
            {
                // Whatever the outcome, the spinner is hidden when a page load ends.
                IsSpinnerVisible = false;
            }
        }

        public override void RegisterEventHandlers()
        {
            base.RegisterEventHandlers();

            Messenger.Default.Register<InvalidUrlFormatMessage>(
                this,
                ScopeId,
                arg => ErrorMessage = new ErrorMessage(Resources.CannotOpenLink));
            Messenger.Default.Register<ValidUrlFormatMessage>(
                this,
                ScopeId,
                arg => ErrorMessage = null);
        }

        /// <summary>
        /// Cached child lists are dropped once connectivity returns, so album covers are fetched
        /// again rather than read from lists cached before the outage.
        /// </summary>
        private void NetworkConnectivityRestoredEventHandler(object sender, EventArgs e)
        {
            _cacheManager.Clear();
        }

        private async void ShowExperienceChannel(ChannelModel channel)
        {
            // Returns at once when the WebView2 runtime check reports the runtime as missing.
            if (WebBrowserHelper.ShowWarningIfWebView2RuntimeNotInstalled())
            {
                return;
            }

            if (_experienceChannelIsOpening)
            {
                _loggerService.Log("Can't open channel because another one is opening", LogLevel.Info);
                return;
            }

            _experienceChannelIsOpening = true;

            try
            {
                // A null source model means the experience URL could not be obtained, so the user
                // is told and nothing opens.
                var experiencesChannelSourceModel = await _lannoliaApiLogicService.GetUrlForExperiencesChannel(channel.Id);
                if (experiencesChannelSourceModel == null)
                {
                    MessageBox.Show(Resources.CannotOpenExperience);
                    return;
                }

                // Builds the organization's base address from the current session; it serves as
                // the base for the channel URI and for the organization home page passed to the
                // viewer.
                var uri = $"https://{SessionRepository.CurrentSession.Organization}.lannolia.biz";

                ExperienceChannelViewer.BrowserSource =
                    experiencesChannelSourceModel.Url?.BuildExperienceChannelUri(uri, channel.Id);

                ExperienceChannelViewer.OrganizationUrl = $"{uri}/webapp2/home";
                // The viewer is given the session access token in bearer form along with the
                // channel id.
                ExperienceChannelViewer.Token = $"Bearer {SessionRepository.CurrentSession.AccessToken}";
                ExperienceChannelViewer.ChannelId = channel.Id;

                // Opens the viewer as a modal dialog and retries on any exception, waiting 1
                // second and then 3 seconds, so there are at most three attempts. A failed attempt
                // is logged and the next one creates a fresh window. If the third attempt fails
                // too, the exception reaches the catch below and is logged.
                Policy
                    .Handle<Exception>()
                    .WaitAndRetry(
                        new[]
                        {
                            TimeSpan.FromSeconds(1),
                            TimeSpan.FromSeconds(3),
                        },
                        (ex, timeSpan, retryCount, context) =>
                        {
                            _loggerService.Log(
                                $"Open WebView failed. " +
                                $"Waiting {timeSpan} seconds before next retry. Retry attempt {retryCount}",
                                LogLevel.Info);
                        }).Execute(() =>
                        {
                            _experienceChannelViewer = new ExperienceChannelViewer
                            {
                                DataContext = ExperienceChannelViewer,
                            };

                            _experienceChannelViewer.Closed += ExperienceChannelViewerClosed;
                            _experienceChannelViewer.ShowDialog();
                            // The dialog has closed by the time this check runs. When the browser
                            // reports it did not open, this throw is what makes the policy retry.
                            if (!ExperienceChannelViewer.BrowserWasOpenedSuccessfully)
                            {
                                throw new Exception();
                            }
                        });
            }
            catch (Exception ex)
            {
                _loggerService.Log(ex, LogLevel.Error);
            }
            finally
            {
                // The guard is cleared here as well as in the Closed handler, so an early return
                // or an exception cannot leave it stuck on.
                _experienceChannelIsOpening = false;
            }
        }

        private void ExperienceChannelViewerClosed(object sender, EventArgs e)
        {
            _experienceChannelIsOpening = false;
        }

        /// <summary>
        /// For each album node, takes the first slide's preview link as the album cover, or null
        /// when the album is empty or the slide has no asset. A cached child list for the album id
        /// is used when present; otherwise a page of one item is fetched. The albums are handled
        /// one at a time, and exceptions are not caught here.
        /// </summary>
        private async void LoadImagesForPhotoAlbum(IEnumerable<ChannelNodeItemViewModel> channelNodes)
        {
            var photoAlbums = channelNodes.Where(x => x.ChannelNode.IsAlbum).ToList();
            foreach (var photoAlbum in photoAlbums)
            {
                var nodeId = photoAlbum.ChannelNode.NodeId;
                List<Infrastructure.Models.ChannelNode> slideNodes;

                if (_cacheManager.ContainsKey(nodeId))
                {
                    slideNodes = _cacheManager.GetCachedItem(nodeId);
                }
                else
                {
                    slideNodes = await _lannoliaApiLogicService.GetChannelNodesAsync(nodeId, new PagingParam(0, 1));
                }

                photoAlbum.ChannelNode.PreviewUrl = slideNodes.FirstOrDefault()?.Asset?.PreviewDownloadLink;
                // Marks the node so the view stops showing the generic folder icon once a cover
                // URL has been set.
                photoAlbum.ChannelNode.IsDefaultFolderIcon = false;
                await LoadImageForChannelNode(photoAlbum);
            }
        }

        /// <summary>
        /// Nothing can be navigated while a load shows the spinner. Returning is allowed only when
        /// a path exists and the target differs from the current last node, so picking the
        /// breadcrumb the user is already on does nothing.
        /// </summary>
        private bool ReturnToFolderCommandCanExecute(string nodeId)
        {
            if (IsSpinnerVisible)
            {
                return false;
            }

            return PathNodes.Any() && PathNodes.Last()?.NodeId != nodeId;
        }

        private async void ReturnToFolderCommandExecuted(string nodeId)
        {
            // Pending child-node loads are cancelled first so they cannot overwrite the folder the
            // user is returning to.
            CancelLoadingChannelNodes();
            ErrorMessage = null;
            IsSpinnerVisible = true;
            // A non-blank id is a breadcrumb inside the current path; a blank or null id means
            // going back to the list of channels.
            if (!string.IsNullOrWhiteSpace(nodeId))
            {
                await ReturnToFolderInTheMiddleOfPathNodes(nodeId);
            }
            else
            {
                ReturnToChannels();
            }

            IsSpinnerVisible = false;
        }

        private async Task ReturnToFolderInTheMiddleOfPathNodes(string nodeId)
        {
            // The path is trimmed only after the target node's children have loaded, and only when
            // the id matches a node already in the path.
            ChannelNodes.Clear();
            var pathNode = PathNodes.FirstOrDefault(x => x.NodeId == nodeId);
            if (await LoadNodesAsync(nodeId) && pathNode != null)
            {
                PathNodes.RemoveAllAfterItem(pathNode);

                // Depth after trimming decides the folder flag, e.g. [channel, A, B, C] returned
                // to B leaves [channel, A, B], a count of 3, so IsInsideFolder becomes true;
                // returning to the channel leaves a count of 1 and false.
                IsInsideFolder = PathNodes.Count > 2;
                IsInsideSmartFolder = false;
                IsInsideAlbum = false;

                // While a search action is in progress, WasInsideFolder is kept as it was.
                if (!IsSearchAction)
                {
                    WasInsideFolder = false;
                }

                VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);

                RaisePathAndIsEmptyChanged();
                IsSpinnerVisible = false;

                LoadImagesForChannelNodes(ChannelNodes);
            }
        }

        private void ReturnToChannels()
        {
            SelectedChannel = null;
            // Assigning a new empty path also recomputes VisiblePathNodes through the setter; the
            // explicit recompute below repeats that step for the empty path.
            PathNodes = new ObservableCollection<NodeIdTitleModel>();
            IsInsideFolder = false;
            IsInsideAlbum = false;
            IsInsideSmartFolder = false;

            if (!IsSearchAction)
            {
                WasInsideFolder = false;
            }

            VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);

            RaisePathAndIsEmptyChanged();
        }

        /// <summary>
        /// With a channel selected the id is looked up among the currently loaded child nodes;
        /// otherwise it is looked up among all channels. Returns null when nothing matches.
        /// </summary>
        private NodeIdTitleModel GetNewPathNode(string nodeId)
        {
            return IsChannelSelected ? ChannelNodes.Select(x => x.ChannelNode).FirstOrDefault(x => x.NodeId == nodeId) : (NodeIdTitleModel)AllChannels.FirstOrDefault(x => x.NodeId == nodeId);
        }

        /// <summary>
        /// Builds the breadcrumb from scratch: selected channel first, then the node's ancestor
        /// folders, then the node itself. Nodes above level 1 need the path fetched from the server
        /// to fill in the folders between the channel and the node.
        /// </summary>
        private async Task SetPathForChannelNode(ChannelNode channelNode)
        {
            PathNodes = new ObservableCollection<NodeIdTitleModel>();

            if (!PathNodes.Contains(SelectedChannel))
            {
                PathNodes.Add(SelectedChannel);
            }

            if (channelNode.Level > 1)
            {
                var channelNodes = await _lannoliaApiLogicService.GetChannelNodePath(channelNode);
                var path = new ObservableCollection<NodeIdTitleModel>();
                // Ancestors go in at index 1, right after the channel, in the order
                // BuildBreadcrumbs returns them.
                PathNodes.InsertRange(1, BuildBreadcrumbs(channelNodes, path, channelNode.ParentNode.Id));
            }

            var nodeIdTitleModel = ConverterExtension.Convert(channelNode);
            PathNodes.Add(nodeIdTitleModel);

            // Flags follow the opened node, so opening a plain folder clears the smart folder flag
            // and the reverse.
            IsInsideFolder = nodeIdTitleModel.IsFolder;
            IsInsideSmartFolder = nodeIdTitleModel.IsSmartFolder;

            VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);

            RaisePathAndIsEmptyChanged();
        }

        /// <summary>
        /// Walks up from parentId through each folder's ParentNode, adding every folder found in
        /// the fetched list, and stops at the first id not in it. E.g. for a node under B, where B
        /// sits under A, path collects [B, A], and the reversed result [A, B] runs top-down. Only
        /// the outermost call's reversed result is used; the inner calls fill the same path.
        /// </summary>
        private IEnumerable<NodeIdTitleModel> BuildBreadcrumbs(List<ChannelNode> folders, ObservableCollection<NodeIdTitleModel> path, string parentId)
        {
            var folder = folders.FirstOrDefault(i => i.Id == parentId);
            if (folder != null)
            {
                path.Add(folder.ToNodeIdTitleModel());
                BuildBreadcrumbs(folders, path, folder.ParentNode.Id);
            }

            return path.Reverse();
        }

        private ObservableCollection<ChannelNodeItemViewModel> GetChannelChildNodesObservableCollection(List<ChannelNode> channelNodes)
        {
            // A null or empty server result becomes an empty collection, so callers can always
            // assign and count it.
            if (channelNodes == null || channelNodes.Count == 0)
            {
                return new ObservableCollection<ChannelNodeItemViewModel>();
            }

            var channelNodeModels = new List<ChannelNodeModel>();
            foreach (var item in channelNodes)
            {
                // Each node keeps its checked state from the selection tracking service, so items
                // selected earlier stay selected after reloading or paging.
                var isSelected = _selectionTrackingService.IsSelected(item);
                var channelNodeModel = ConverterExtension.Convert(item, isSelected);
                channelNodeModels.Add(channelNodeModel);
            }

            return new ObservableCollection<ChannelNodeItemViewModel>(channelNodeModels.Select(x => _channelNodeItemViewModelFactory.Create(x)).ToList());
        }

        /// <summary>
        /// Resets paging to the start and replaces ChannelNodes with page 0. It returns true
        /// whenever it finishes; a failing fetch surfaces as an exception rather than as false.
        /// </summary>
        private async Task<bool> LoadNodesAsync(string nodeId)
        {
            ResetPagings();
            ChannelNodes = await GetChannelNodes(nodeId, 0);

            return true;
        }

        private async Task<ObservableCollection<ChannelNodeItemViewModel>> GetChannelNodes(string nodeId, uint pageNumber)
        {
            var channelNodes = await _lannoliaApiLogicService.GetChannelNodesAsync(
                nodeId,
                new PagingParam(pageNumber, Consts.DefaultPageSize));

            return GetChannelChildNodesObservableCollection(channelNodes);
        }

        /// <summary>
        /// The first channel's images are loaded alone and awaited, then the rest are loaded
        /// concurrently with a limit argument of 10. Once the view model is cleaned up, each
        /// remaining item throws TaskCanceledException, and that exception is swallowed below to
        /// end the loop quietly.
        /// </summary>
        private async void LoadImagesForChannels(IEnumerable<ChannelModel> channelNodeModels)
        {
            try
            {
                var channelModels = channelNodeModels.ToList();
                if (!channelModels.Any())
                {
                    return;
                }

                await UpdateChannelImagesAsync(channelModels.FirstOrDefault());

                await channelModels
                    .Skip(1)
                    .ForEachAsyncConcurrent(
                        async channel =>
                        {
                            if (IsCleanedUp)
                            {
                                throw new TaskCanceledException();
                            }

                            await UpdateChannelImagesAsync(channel);
                        },
                        10);
            }
            catch (TaskCanceledException)
            {
                // ignore task cancellation
            }
        }

        private async Task UpdateChannelImagesAsync(ChannelModel channel)
        {
            var isBackgroundUriAvailable = channel.BackgroundDownloadUrl != null;
            var isCoverUriAvailable = channel.CoverDownloadUrl != null;
            var isLogoUriAvailable = channel.LogoDownloadUrl != null;
            // A template preview counts only for template channels whose current template asset
            // has a non-empty preview link.
            var isTemplatePreviewUrlAvailable = channel.Type == ChannelTypes.Template &&
                                                channel.CurrentTemplateAsset != null &&
                                                channel.CurrentTemplateAsset.PreviewDownloadLink.IsNotNullOrEmpty();
            var imageLoadTasks = new List<Task>();
            if (isBackgroundUriAvailable)
            {
                imageLoadTasks.Add(_lannoliaApiLogicService.LoadImage(channel.BackgroundDownloadUrl));
            }

            if (isLogoUriAvailable)
            {
                imageLoadTasks.Add(_lannoliaApiLogicService.LoadImage(channel.LogoDownloadUrl));
            }

            if (isTemplatePreviewUrlAvailable)
            {
                imageLoadTasks.Add(_lannoliaApiLogicService.LoadImage(channel.CurrentTemplateAsset?.PreviewDownloadLink));
            }

            if (isCoverUriAvailable)
            {
                imageLoadTasks.Add(_lannoliaApiLogicService.LoadImage(channel.CoverDownloadUrl));
            }

            // All available images download in parallel, and the image sources are refreshed only
            // after every download has finished.
            await Task.WhenAll(imageLoadTasks.ToArray());

            if (isBackgroundUriAvailable)
            {
                channel.UpdateBackgroundSource();
            }

            if (isCoverUriAvailable)
            {
                channel.UpdateCoverSource();
            }

            if (isLogoUriAvailable)
            {
                channel.UpdateLogoSource();
            }

            // The template preview source is refreshed for every template channel, even when no
            // preview link was available to download.
            if (channel.Type == ChannelTypes.Template)
            {
                channel.UpdateTemplatePreviewSource();
            }
        }

        /// <summary>
        /// A node id that belongs to a template channel opens the experience viewer right away, as
        /// a side effect of this check, and returns false so the command does not also try to
        /// browse it.
        /// </summary>
        private bool OpenFolderCommandCanExecute(string nodeId)
        {
            var channel = AllChannels.FirstOrDefault(c => c.NodeId == nodeId);

            if (channel != null && channel.Type == ChannelTypes.Template)
            {
                ShowExperienceChannel(channel);
                return false;
            }

            if (ChannelCannotBeOpened(nodeId))
            {
                return false;
            }

            // Inside a channel, only child nodes that are folders or smart folders can be opened
            // from here; an id not among the loaded nodes cannot.
            if (IsChannelSelected)
            {
                var foundChannelNode = ChannelNodes.Select(x => x.ChannelNode).FirstOrDefault(x => x.NodeId == nodeId);
                return foundChannelNode != null && foundChannelNode.IsFolderOrSmartFolder;
            }

            return true;
        }

        /// <summary>
        /// Returns false for ids that are not channels, so child nodes pass this check. A channel
        /// is blocked while the spinner shows or when its type is anything other than Classic, and
        /// an unrecognized type is also logged as a warning.
        /// </summary>
        private bool ChannelCannotBeOpened(string nodeId)
        {
            var channel = AllChannels.FirstOrDefault(c => c.NodeId == nodeId);

            if (channel == null)
            {
                return false;
            }

            if (IsSpinnerVisible ||
                channel.Type != ChannelTypes.Classic)
            {
                if (channel.Type == ChannelTypes.Unknown)
                {
                    _loggerService.Log($"Channel with node id {nodeId} is not recognized", LogLevel.Warn);
                }

                return true;
            }

            return false;
        }

        private void StartEvent(bool isOpenningChannel, NodeIdTitleModel childNode)
        {
            DoEvent(isOpenningChannel, childNode, _performanceCounterService.StartEvent);
        }

        /// <summary>
        /// Stopping an event that was never started can throw; the error is logged along with the
        /// node type and reported to telemetry instead of breaking navigation.
        /// </summary>
        private void StopAndLogEvent(bool isOpenningChannel, NodeIdTitleModel childNode)
        {
            try
            {
                DoEvent(isOpenningChannel, childNode, _performanceCounterService.StopAndLogEvent);
            }
            catch (Exception ex)
            {
                var channelNode = childNode as ChannelNodeModel;
                _loggerService.Log(ex, LogLevel.Error);
                _loggerService.Log($"Event is not started for node type '{channelNode?.Type}'", LogLevel.Info);
                _telemetryService.Notify(ex);
            }
        }

        /// <summary>
        /// Chooses the performance event name. Opening from an empty path is a channel; otherwise
        /// the node's type string is compared with the enum member values for collection, smart
        /// collection and album. Any other node, including a non-ChannelNodeModel node whose type
        /// stays empty, starts or stops no event.
        /// </summary>
        private void DoEvent(bool isOpenningChannel, NodeIdTitleModel childNode, Action<string> action)
        {
            if (isOpenningChannel)
            {
                action.Invoke("Open channel");
                return;
            }

            var channelNode = childNode as ChannelNodeModel;
            var type = string.Empty;

            if (channelNode != null)
            {
                type = channelNode.Type;
            }

            if (type == ChannelNodeType.Collection.GetEnumMemberStringValue())
            {
                action.Invoke("Open folder");
                return;
            }

            if (type == ChannelNodeType.SmartCollection.GetEnumMemberStringValue())
            {
                action.Invoke("Open smart folder");
                return;
            }

            if (type == ChannelNodeType.Album.GetEnumMemberStringValue())
            {
                action.Invoke("Open photo album");
            }
        }

        /// <summary>
        /// async void because it is the command's execute delegate; exceptions from OpenFolder are
        /// not caught here.
        /// </summary>
        private async void OpenFolderCommandExecuted(string nodeId)
        {
            await OpenFolder(nodeId);
        }

        private void RaiseIsEmptyChanged()
        {
            RaisePropertyChanged(() => IsEmpty);
            RaisePropertyChanged(() => EmptyMessage);
        }

        private void RaisePathAndIsEmptyChanged()
        {
            RaisePathNodesChanged();
            RaiseIsEmptyChanged();
        }

        private void RaisePathNodesChanged()
        {
            foreach (var item in PathNodes)
            {
                // Flags each path node as last or not, so only the final breadcrumb is marked as
                // the current location.
                item.IsLastElement = PathNodes.IndexOf(item) == PathNodes.Count - 1;
            }

            RaisePropertyChanged(() => PenultimatePathNode);
            RaisePropertyChanged(() => LastPathNode);
        }

        /// <summary>
        /// Opens a channel or a child node by id. An empty path means a channel is being opened,
        /// which decides the event name. The node's children load first, and the node is added to
        /// the path only when it was found.
        /// </summary>
        private async Task OpenFolder(string nodeId)
        {
            if (string.IsNullOrWhiteSpace(nodeId))
            {
                return;
            }

            var newPathNode = GetNewPathNode(nodeId);
            var isOpenningChannel = PathNodes.Count == 0;
            StartEvent(isOpenningChannel, newPathNode);

            ErrorMessage = null;
            // Cancels any loads still running before the node collection is cleared and reloaded.
            CancelLoadingChannelNodes();
            if (!IsChannelSelected)
            {
                SelectedChannel = newPathNode as ChannelModel;
            }

            ChannelNodes.Clear();
            IsSpinnerVisible = true;
            if (await LoadNodesAsync(nodeId) && newPathNode != null)
            {
                // The path collection is changed on the UI dispatcher because it is bound to the
                // view.
                DispatcherHelper.UIDispatcher.Invoke(() =>
                {
                    PathNodes.Add(newPathNode);
                });

                // Folder, album and smart folder flags are updated only below the channel root and
                // only for channel nodes, not for the channel itself.
                if (PathNodes.Count > 1)
                {
                    var channelNode = newPathNode as ChannelNodeModel;
                    if (channelNode != null)
                    {
                        IsInsideFolder = channelNode.IsFolder;
                        IsInsideAlbum = channelNode.IsAlbum;
                        IsInsideSmartFolder = channelNode.IsSmartFolder;
                        WasInsideFolder = true;
                    }
                }

                VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);
                RaisePathNodesChanged();
                RaisePropertyChanged(() => IsEmpty);

                LoadImagesForChannelNodes(ChannelNodes);
                IsSpinnerVisible = false;
            }

            // The event is stopped whether or not the node was found, so every StartEvent call
            // above is paired with a stop.
            StopAndLogEvent(isOpenningChannel, newPathNode);

            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                RaisePropertyChanged(() => VisiblePathNodes);
            });
        }

        /// <summary>
        /// Removes only the network subscription made in the constructor; message registrations are
        /// removed by Cleanup.
        /// </summary>
        public void Dispose()
        {
            _lannoliaApiLogicService.ApiService.NetworkConnectivityRestored -= NetworkConnectivityRestoredEventHandler;
        }
    }
}
