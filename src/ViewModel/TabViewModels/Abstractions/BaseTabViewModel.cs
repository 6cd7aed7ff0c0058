/*
 * Base for tab view models that show a list of channel nodes: it keeps IsChannelNodesEmpty in step
 * with ChannelNodes, loads node preview images in batches, and throttles refreshes. Initialize
 * stamps LastRefreshTime and starts image loading without awaiting it; RefreshAsync re-runs
 * Initialize only when the refresh delay has passed, then calls Invalidate. Image loading uses a
 * cancellation source that CancelLoadingChannelNodes and Cleanup cancel. The CollectionChanged
 * handler is attached in the service constructor, moved to each collection assigned to
 * ChannelNodes, and detached by Dispose.
 */
namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions
{
    using GalaSoft.MvvmLight.Messaging;
    using Lannolia.OutlookDesktopAddIn.Infrastructure;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
    using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class BaseTabViewModel : InitializableViewModel, IBaseTabViewModel, IDisposable
    {
        protected readonly ILoggerService _loggerService;
        protected readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        protected readonly ISelectionTrackingService _selectionTrackingService;
        protected readonly ITelemetryService _telemetryService;
        protected readonly IPerformanceCounterService _performanceCounterService;

        /// <summary>
        /// Replaced on each image-loading run, so cancelling it affects only the latest run.
        /// </summary>
        protected CancellationTokenSource _currentCancellationTokenSource;

        /// <summary>
        /// Number of image loads started before the loop waits for them.
        /// </summary>
        private const int BatchSize = 20;

        private ObservableCollection<ChannelNodeItemViewModel> _channelNodes;
        private bool _isSelected;
        private bool _isChannelNodesEmpty = true;

        protected DateTime LastRefreshTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Leaves the services and ChannelNodes null and attaches no handler, so ChannelNodes must
        /// be assigned before Dispose or image loading are used.
        /// </summary>
        protected BaseTabViewModel()
        {
        }

        protected BaseTabViewModel(ILannoliaApiLogicService lannoliaApiLogicService,
            ISelectionTrackingService selectionTrackingService,
            ILoggerService loggerService,
            IPerformanceCounterService performanceCounterService,
            ITelemetryService telemetryService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _selectionTrackingService = selectionTrackingService;
            _loggerService = loggerService;
            _performanceCounterService = performanceCounterService;
            _telemetryService = telemetryService;
            _channelNodes = new ObservableCollection<ChannelNodeItemViewModel>();

            _channelNodes.CollectionChanged += ChannelNodesOnCollectionChanged;
        }

        public virtual ObservableCollection<ChannelNodeItemViewModel> ChannelNodes
        {
            get
            {
                return _channelNodes;
            }
            // Moves the CollectionChanged handler from the old collection to the new one so
            // emptiness tracks whichever collection is current. value must be non-null, since the
            // handler is attached to it without a check.
            set
            {
                if (_channelNodes != null)
                {
                    _channelNodes.CollectionChanged -= ChannelNodesOnCollectionChanged;
                }

                IsChannelNodesEmpty = value == null || value.Count == 0;
                Set(ref _channelNodes, value);
                _channelNodes.CollectionChanged += ChannelNodesOnCollectionChanged;
            }
        }

        public double TabWidth { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                Set(ref _isSelected, value);
            }
        }

        public string ScopeId { get; set; }

        public bool IsChannelNodesEmpty
        {
            get
            {
                return _isChannelNodesEmpty;
            }
            set
            {
                Set(ref _isChannelNodesEmpty, value);
            }
        }

        protected bool IsCleanedUp { get; private set; }

        /// <summary>
        /// Starts loading and returns at once; the async work is not awaited, so callers cannot
        /// wait for it.
        /// </summary>
        public virtual void LoadImagesForChannelNodes(IList<ChannelNodeItemViewModel> channelNodes)
        {
            LoadImagesForChannelNodesAsync(channelNodes);
        }

        public void CancelLoadingChannelNodes()
        {
            _currentCancellationTokenSource?.Cancel();
        }

        public virtual async Task RefreshCurrentPath()
        {
            await RefreshAsync();
        }

        /// <summary>
        /// Stops further image loads and swaps in an empty collection, which sets
        /// IsChannelNodesEmpty to true.
        /// </summary>
        public override void Cleanup()
        {
            IsCleanedUp = true;
            CancelLoadingChannelNodes();
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();
            base.Cleanup();
        }

        /// <summary>
        /// Image loading runs in the background while base initialization proceeds.
        /// </summary>
        public override Task Initialize(CancellationToken token)
        {
            LastRefreshTime = DateTime.Now;
            LoadImagesForChannelNodes(ChannelNodes);
            return base.Initialize(token);
        }

        public virtual void Invalidate()
        {
        }

        public virtual bool IsRefreshRequired()
        {
            return LastRefreshTime.IsRefreshRequired(Consts.DefaultRefreshDelayTimeMilliseconds);
        }

        /// <summary>
        /// Skips the reload when IsRefreshRequired returns false for the default delay. The spinner
        /// is reset in finally even if Initialize throws; Invalidate runs only after Initialize
        /// succeeds.
        /// </summary>
        public async Task RefreshAsync()
        {
            if (LastRefreshTime.IsRefreshRequired(Consts.DefaultRefreshDelayTimeMilliseconds) == false)
            {
                return;
            }

            try
            {
                this.IsSpinnerVisible = true;
                this.LastRefreshTime = DateTime.Now;
                await this.Initialize(CancellationToken.None);
                Invalidate();
            }
            finally
            {
                this.IsSpinnerVisible = false;
            }
        }

        public virtual void RegisterEventHandlers()
        {
        }

        public virtual void GoBack()
        {
        }

        /// <summary>
        /// Tolerates a null node or ChannelNode; the loaded string is discarded here, and the node
        /// refreshes its own preview source afterwards.
        /// </summary>
        protected async Task LoadImageForChannelNode(ChannelNodeItemViewModel channelNodeItemViewModel)
        {
            await LoadImage(channelNodeItemViewModel?.ChannelNode?.PreviewUrl, channelNodeItemViewModel?.ChannelNode?.Title);

            channelNodeItemViewModel?.UpdatePreviewSource();
        }

        /// <summary>
        /// Returns an empty string for an empty uri without calling the service. On a service
        /// failure it logs the error with the uri in the exception data, sends it to telemetry and
        /// returns empty instead of rethrowing.
        /// </summary>
        protected async Task<string> LoadImage(string uri, string title)
        {
            if (uri.IsNullOrEmpty()) return string.Empty;
            try
            {
                return await _lannoliaApiLogicService.LoadImage(uri, title);
            }
            catch (Exception e)
            {
                _loggerService.Log("Cannot load image from uri " + uri, LogLevel.Error);
                if (uri.IsNotNullOrEmpty())
                    e.Data.Add("uri", uri);
                _loggerService.Log(e, LogLevel.Error);
                _telemetryService.Notify(e);
                return string.Empty;
            }
        }

        private void ChannelNodesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            IsChannelNodesEmpty = ChannelNodes == null || ChannelNodes.Count == 0;
        }

        /// <summary>
        /// Iterates a snapshot of the list, so collection changes during the awaits do not break
        /// the loop. Only nodes with a PreviewUrl count toward a batch; search nodes load even
        /// without HasPreview, other nodes only with it. Each batch of 20 is awaited until all
        /// finish or the task from token.AsTask completes. Example: 45 loadable nodes give waits
        /// after 20 and 40, then a final wait for 5. Cancellation stops new loads; ones already
        /// started continue.
        /// </summary>
        private async void LoadImagesForChannelNodesAsync(IList<ChannelNodeItemViewModel> channelNodes)
        {
            _loggerService.Log("Start loading images");
            _currentCancellationTokenSource = new CancellationTokenSource();
            var token = _currentCancellationTokenSource.Token;

            var tasks = new List<Task>();
            var batchedChannelGroups = 0;

            foreach (var channelNode in channelNodes.ToList())
            {
                if (channelNode.ChannelNode.PreviewUrl != null)
                {
                    if (token.IsCancellationRequested)
                    {
                        _loggerService.Log("Images loading cancelled");
                        return;
                    }

                    if (IsNotSearchNode(channelNode) && !channelNode.HasPreview()) continue;
                    var task = LoadImageForChannelNode(channelNode);
                    tasks.Add(task);
                    batchedChannelGroups++;
                }

                if (batchedChannelGroups == BatchSize)
                {
                    await Task.WhenAny(Task.WhenAll(tasks), token.AsTask());
                    batchedChannelGroups = 0;
                    tasks.Clear();
                }
            }

            if (tasks.Count > 0)
                await Task.WhenAny(Task.WhenAll(tasks), token.AsTask());

            _loggerService.Log("Images are loaded");
        }


        /// <summary>
        /// True when PreviewType is neither SearchV3 nor Search.
        /// </summary>
        private static bool IsNotSearchNode(ChannelNodeItemViewModel channelNodeItemViewModel)
        {
            return
                channelNodeItemViewModel.ChannelNode.PreviewType != ChannelNodeModelPreviewType.SearchV3 &&
                channelNodeItemViewModel.ChannelNode.PreviewType != ChannelNodeModelPreviewType.Search;
        }

        public void Dispose()
        {
            _channelNodes.CollectionChanged -= ChannelNodesOnCollectionChanged;
        }

        /// <summary>
        /// Exposes the inherited IsInDesignMode through the interface.
        /// </summary>
        bool IBaseTabViewModel.IsInDesignMode => IsInDesignMode;
    }
}
