/*
 * Handles events that a browser page's JavaScript sends as a LannoliaEvent (a string Type plus a
 * Data payload) and turns them into selection state and insert commands. HandleLannoliaJSEvent
 * dispatches each event by type: track events may open a URL or reveal a page to insert, selection
 * events replace the list of page-selected asset ids, and link events open a single asset, profile
 * or folder. InsertCommand merges the page selections with any checked single-opened assets and
 * raises AssetsSelectionChanged, then MarkedForClosure and Close. InsertPageCommand sends the
 * remembered destination page id the same way. One SemaphoreSlim, created in Initialize,
 * serializes event handling and both commands, so Initialize must run before any of them.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class LannoliaJsEventHandler : ViewModelBase
    {
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private readonly ILoggerService _loggerService;
        private readonly IBrowserService _browserService;
        private readonly ITelemetryService _telemetryService;

        /// <summary>
        /// Ids from the latest "assets-selected" message; each message replaces the list, an insert
        /// merges it with the checked opened assets, and it is then reset to empty.
        /// </summary>
        private List<string> _selectedAssets = new List<string>();
        private bool _isInserting;
        private bool _isPageAssetVisible;
        private bool _isPageAssetShareable;
        private string _insertButtonText;
        /// <summary>
        /// Assets opened one at a time, keyed by the link they were opened from, so opening the
        /// same link again replaces the earlier view model; only entries whose IsChecked is true
        /// count, and a null IsChecked counts as unchecked.
        /// </summary>
        private Dictionary<string, ChannelNodeItemViewModel> _experienceAssets = new Dictionary<string, ChannelNodeItemViewModel>();
        private ChannelNodeItemViewModel _selectedAsset;
        private bool _isSpinnerVisible;
        /// <summary>
        /// For event syncing: Avoid inserting multiple assets but only once:
        /// Inserting multiple windows can happen during the changing of focus to the outlook window from the browser window
        /// (The browser window then will inherit the value of the window underneath in the z stack but since JS checks for each window)
        /// Therefore we need to ensure that only one event at a time is processed
        /// </summary>
        private SemaphoreSlim _selectionSemaphore;

        private const string LannoliaAssetLink = "lannolia-asset-link";
        private const string LannoliaAssetsSelected = "assets-selected";
        private const string LannoliaProfileLink = "lannolia://profile";
        private const string LannoliaFolderLink = "lannolia://folder";
        private const string LannoliaTrackEvent = "lannolia-track-event";
        private const string PageClosedEvent = "page-closed";

        public bool BrowserWasOpenedSuccessfully { get; set; }

        /// <summary>
        /// Copied into ParentChannelNodeId of every asset opened through a link event.
        /// </summary>
        public string ChannelId { get; set; }
        /// <summary>
        /// Set by OpenUrlAsync from a track event's touchpoint, sent by InsertPageCommand, and then
        /// cleared.
        /// </summary>
        public string DestinationPageId { get; set; }

        public event EventHandler Close;
        public event EventHandler MarkedForClosure;
        public event EventHandler<AssetsSelectionChangedArgs> AssetsSelectionChanged;

        /// <summary>
        /// InsertCommand is gated by CanInsert; InsertPageCommand has no CanExecute, so the command
        /// itself is always enabled and visibility is governed by IsPageAssetVisible.
        /// </summary>
        public RelayCommand InsertCommand { get; }
        public RelayCommand InsertPageCommand { get; }

        public ChannelNodeItemViewModel SelectedAsset
        {
            get => _selectedAsset;
            set => Set(ref _selectedAsset, value);
        }

        public bool IsPageAssetVisible
        {
            get => _isPageAssetVisible;
            set => Set(ref _isPageAssetVisible, value);
        }

        public bool IsPageAssetShareable
        {
            get => _isPageAssetShareable;
            set => Set(ref _isPageAssetShareable, value);
        }

        public bool IsSpinnerVisible
        {
            get => _isSpinnerVisible;
            set => Set(ref _isSpinnerVisible, value);
        }

        public bool IsInserting
        {
            get => _isInserting;
            set => Set(ref _isInserting, value);
        }

        public string InsertButtonText
        {
            get => _insertButtonText;
            set => Set(ref _insertButtonText, value);
        }

        /// <summary>
        /// The semaphore is not created here, so Initialize must be called before events or
        /// commands arrive.
        /// </summary>
        public LannoliaJsEventHandler(ILannoliaApiLogicService lannoliaApiLogicService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ILoggerService loggerService, IBrowserService browserService, ITelemetryService telemetryService)
        {
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            _loggerService = loggerService;
            _browserService = browserService;
            _telemetryService = telemetryService;
            InsertCommand = new RelayCommand(InsertCommandExecuted, CanInsert);
            InsertPageCommand = new RelayCommand(InsertPageCommandExecuted);
        }

        /// <summary>
        /// Clears selections left from an earlier use and creates a fresh single-slot semaphore
        /// that every handler and command awaits.
        /// </summary>
        public void Initialize()
        {
            InsertButtonText = Resources.InsertItem;
            _selectedAssets = new List<string>();
            _experienceAssets = new Dictionary<string, ChannelNodeItemViewModel>();
            InsertCommand.RaiseCanExecuteChanged();
            InsertPageCommand.RaiseCanExecuteChanged();
            _selectionSemaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Each event is handled while holding the semaphore, including awaited API calls, so a
        /// second event waits until the first finishes. The returns inside the switch still run the
        /// finally block, which releases the semaphore before any close events are raised.
        /// </summary>
        public async void HandleLannoliaJSEvent(LannoliaEvent lannoliaEvent)
        {
            //this ensures we only close in case of the insert dialog being closed
            var shouldClose = false;
            await _selectionSemaphore.WaitAsync();
            try
            {
                // String form of the payload, used for the selection JSON and for the "offset"
                // check on link events.
                var data = lannoliaEvent.Data?.ToString();
                switch (lannoliaEvent.Type)
                {
                    case LannoliaTrackEvent:
                        await OpenUrlAsync(lannoliaEvent);
                        return;
                    case LannoliaAssetsSelected:
                        UpdateSelections(data);
                        return;
                    // Link events whose payload lacks "offset" fall through to default and are
                    // ignored.
                    case LannoliaAssetLink when data.Contains("offset"):
                        // True only when the single-asset branch of OpenSingleAsset reports that
                        // the asset was opened; profile and folder links return false.
                        shouldClose = await OpenSingleAsset(lannoliaEvent);
                        return;
                    case PageClosedEvent:
                        IsPageAssetVisible = false;
                        return;
                    default:
                        return;
                }
            }
            finally
            {
                _selectionSemaphore.Release();
                //when opening an Experience Channel Link, it's not necessary to close/minimize WebViewEvents page
                //we want to close it in case of an Asset Insert
                if (shouldClose)
                {
                    MarkedForClosure?.Invoke(this, EventArgs.Empty);
                    Close?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void UpdateInsertButtonText()
        {
            // Counts checked opened assets plus page selections; for example, two page ids and one
            // checked opened asset give 3.
            var countOfInserts = _experienceAssets.Count(e => e.Value.IsChecked ?? false) + _selectedAssets.Count;
            InsertButtonText = countOfInserts.GetInsertButtonName();

            // Lets the insert button re-evaluate CanInsert against the new counts.
            InsertCommand.RaiseCanExecuteChanged();
        }

        private async Task OpenUrlAsync(LannoliaEvent lannoliaEvent)
        {
            try
            {
                // Data is expected to be a JObject with an "event" property; a failed cast or
                // missing key throws and is caught below, which hides the page insert option.
                var eventJson = ((JObject)lannoliaEvent.Data)["event"].ToString();
                var token = JToken.Parse(eventJson);
                ExperienceEvent experienceEvent = new ExperienceEvent();
                // The event may arrive as an array, where the first element is used, or as a
                // single object; any other token leaves a default ExperienceEvent.
                if (token is JArray)
                {
                    experienceEvent = JsonConvert.DeserializeObject<List<ExperienceEvent>>(eventJson)[0];
                }
                else if (token is JObject)
                {
                    experienceEvent = JsonConvert.DeserializeObject<ExperienceEvent>(eventJson);
                }

                // Any URL starting with "http", which includes https, goes to the external browser
                // instead of the page-insert path.
                if (experienceEvent != null && experienceEvent.Touchpoint?.Url != null && experienceEvent.Touchpoint.Url.StartsWith("http"))
                {
                    _browserService.OpenBrowser(experienceEvent.Touchpoint.Url);
                }
                else if (Guid.TryParse(experienceEvent.Touchpoint.DestinationId, out _) ||
                         Guid.TryParse(experienceEvent.Touchpoint.SourceId, out _))
                {
                    DestinationPageId = Guid.TryParse(experienceEvent.Touchpoint.DestinationId, out _) ? experienceEvent.Touchpoint.DestinationId : experienceEvent.Touchpoint.SourceId;
                    var channelNode = await _lannoliaApiLogicService.GetAsset(DestinationPageId);
                    IsPageAssetShareable = channelNode.IsShareable;
                    // The page insert option shows only when the asset's file type name equals
                    // Page, compared in lower case.
                    IsPageAssetVisible = channelNode.FileType.ToString().ToLower().Equals(AssetType.Page.ToString().ToLower());
                }
                else
                {
                    IsPageAssetVisible = false;
                }
            }
            catch (Exception e)
            {
                IsPageAssetVisible = false;
                _loggerService.Log(e, LogLevel.Error);
            }
        }

        /// <summary>
        /// Attached to the opened asset in OpenSingleAsset so that checking or unchecking it
        /// updates the button text and CanInsert.
        /// </summary>
        private void SelectedAsset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedAsset.IsChecked))
            {
                UpdateInsertButtonText();
            }
        }

        private bool CanInsert()
        {
            // True when the page reported any selection or any opened asset is checked.
            return _selectedAssets.Any() || _experienceAssets.Count(e => e.Value.IsChecked ?? false) > 0;
        }

        /// <summary>
        /// Connectivity is checked before taking the semaphore; when offline the command returns
        /// silently and keeps the selections.
        /// </summary>
        private async void InsertCommandExecuted()
        {
            var isNetworkConnectivity = await _lannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync();
            if (!isNetworkConnectivity)
                return;

            try
            {
                await _selectionSemaphore.WaitAsync();
                // Checked opened assets are appended after the page selections, with no removal of
                // duplicates.
                _selectedAssets = _selectedAssets.Concat(
                        _experienceAssets.Where(s => s.Value.IsChecked ?? false).Select(s => s.Value.ChannelNode.AssetId))
                    .ToList();

                AssetsSelectionChanged?.Invoke(this, new AssetsSelectionChangedArgs(_selectedAssets));
                MarkedForClosure?.Invoke(this, EventArgs.Empty);
                // AssetsSelectionChanged gets called the second you Start indexing not after inserting -
                // After needs to happen because selection can change, while inserting
                _selectedAssets = new List<string>();

                Close?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                _loggerService.Log(e, LogLevel.Error);
            }
            finally
            {
                _selectionSemaphore.Release();
            }
        }

        /// <summary>
        /// Sends a one-element list holding DestinationPageId and then clears it, so a later track
        /// event must set it again; unlike InsertCommand it raises Close but not MarkedForClosure.
        /// </summary>
        private async void InsertPageCommandExecuted()
        {
            var isNetworkConnectivity = await _lannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync();
            if (!isNetworkConnectivity)
                return;

            try
            {
                await _selectionSemaphore.WaitAsync();
                AssetsSelectionChanged?.Invoke(this, new AssetsSelectionChangedArgs(new List<string> { DestinationPageId }));
                DestinationPageId = string.Empty;

                Close?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                _loggerService.Log(e, LogLevel.Error);
            }
            finally
            {
                _selectionSemaphore.Release();
            }
        }

        private void UpdateSelections(object json)
        {
            // The payload is a JSON array of objects whose Id values form the new selection; it
            // replaces the earlier list instead of adding to it.
            var result = JsonConvert.DeserializeObject<List<ExperienceAsset>>((string)json);

            _selectedAssets = result.Select(e => e.Id).ToList();

            UpdateInsertButtonText();
        }

        /// <summary>
        /// Returns true only from the single-asset branch; profile and folder links raise Close
        /// themselves after the user confirms with OK, and a cancel leaves the page open.
        /// </summary>
        private async Task<bool> OpenSingleAsset(LannoliaEvent lannoliaEvent)
        {

            ExperienceAssetOpenedArgs eventData = JsonConvert.DeserializeObject<ExperienceAssetOpenedArgs>(lannoliaEvent.Data.ToString());

            if (eventData.Link.StartsWith(LannoliaProfileLink))
            {
                // Profile links resolve to a channel whose Id is looked up in the current window's
                // channel list; if no channel matches, the user sees CannotOpenFile.
                var channelNode = await _lannoliaApiLogicService.GetChannelByAppLink(eventData.Link);

                var channel = ViewModelLocator.GetCurrentWindowMainViewModel()
                    .TabsControlViewModel.ChannelTabViewModel.AllChannels.FirstOrDefault(c => c.Id == channelNode?.Id);
                if (channel == null)
                {
                    MessageBox.Show(Resources.CannotOpenFile);
                    return false;
                }
                if (MessageBox.Show(Resources.LeaveExperienceMessage,
                    Resources.OpenExperienceLink, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Close?.Invoke(this, EventArgs.Empty);
                    // Navigates to the channel's root node in the main window after closing this
                    // page.
                    ViewModelLocator.GetCurrentWindowMainViewModel().TabsControlViewModel.ChannelTabViewModel.OpenFolderCommand.Execute(channel?.NodeId);
                }
            }
            else if (eventData.Link.StartsWith(LannoliaFolderLink))
            {
                // Folder links resolve to a node; its Channel.Id must match a known channel before
                // the folder itself is opened.
                var channelNode = await _lannoliaApiLogicService.GetChannelNodeByAppLink(null, eventData.Link);

                var channel = ViewModelLocator.GetCurrentWindowMainViewModel()
                    .TabsControlViewModel.ChannelTabViewModel.AllChannels.FirstOrDefault(x => x.Id == channelNode?.Channel?.Id);
                if (channel == null)
                {
                    MessageBox.Show(Resources.CannotOpenFile);
                    return false;
                }
                if (MessageBox.Show(Resources.LeaveExperienceMessage,
                      Resources.OpenExperienceLink, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Close?.Invoke(this, EventArgs.Empty);
                    await ViewModelLocator.GetCurrentWindowMainViewModel().TabsControlViewModel.ChannelTabViewModel.
                        OpenFolder(channelNode);
                }
            }
            else
            {
                SelectedAsset = await GetAssetByAppLink(eventData);
                if (SelectedAsset == null)
                {
                    MessageBox.Show(Resources.CannotOpenFile);
                    return false;
                }

                // Unsubscribing first keeps a view model opened twice from getting the handler
                // attached twice.
                SelectedAsset.PropertyChanged -= SelectedAsset_PropertyChanged;
                SelectedAsset.PropertyChanged += SelectedAsset_PropertyChanged;
                // Marks the node as an experience-channel preview belonging to ChannelId before it
                // is opened.
                SelectedAsset.ChannelNode.PreviewType = ChannelNodeModelPreviewType.ExperienceChannel;
                SelectedAsset.ChannelNode.ParentChannelNodeId = ChannelId;
                SelectedAsset.AppLinkId = GetAssetIdFromLink(eventData);
                SelectedAsset.IsExperienceAsset = true;

                // URL-type nodes are not flagged with SelectedAssetIsVisible; every other type is.
                if (!SelectedAsset.ChannelNode.Type.ToLower().Equals(AssetType.Url.ToString().ToLower()))
                {
                    SelectedAsset.SelectedAssetIsVisible = true;
                }

                // The result of OpenAsset becomes shouldClose in HandleLannoliaJSEvent.
                return SelectedAsset.OpenAsset();
            }

            return false;
        }
        private string GetAssetIdFromLink(ExperienceAssetOpenedArgs asset)
        {
            try
            {
                return asset.Link.Split('/')[3].Split('?')[0];
            }
            catch (Exception e)
            {
                // A link with fewer than four segments lands here; the error is logged and
                // reported through the static ViewModelLocator services, and an empty id is
                // returned.
                ViewModelLocator.LoggerService.Log("Error while trying to get asset id from link " + asset.Link, e, LogLevel.Error);
                ViewModelLocator.TelemetryService.Notify(e);
                return string.Empty;
            }
        }
        private async Task<ChannelNodeItemViewModel> GetAssetByAppLink(ExperienceAssetOpenedArgs asset)
        {
            // The link is passed as the first argument here, whereas the folder branch passes it
            // as the second.
            var channelNode = await _lannoliaApiLogicService.GetChannelNodeByAppLink(asset.Link, null);

            if (channelNode == null)
            {
                return null;
            }

            var viewModelItem = _channelNodeItemViewModelFactory.Create(channelNode.Convert());

            // Registering the view model by link lets its checked state count toward inserts;
            // reopening the same link replaces the entry.
            _experienceAssets[asset.Link] = viewModelItem;

            return viewModelItem;
        }
    }
}
