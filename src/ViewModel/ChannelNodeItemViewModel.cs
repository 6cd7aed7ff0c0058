/*
 * Wraps one channel node model for a list view and derives everything the item template shows from
 * it: title, icon path, preview thumbnail, relative update time and checkbox visibility. Checking
 * or unchecking goes through the IsChecked setter into ChangeNodeItemState, which may force the
 * value to false and then reports the change to the selection tracking service. Opening an item
 * shows a modal SingleAssetView bound to this view model after setting at most one asset-type
 * visibility flag. GetAssetViewsLinks fills download, view and PDF links from the API before a
 * preview and marks unsupported formats as not previewable. OnSingleAssetViewClosed re-enables the
 * main view model and restores the title that a failed preview may have replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.WpfControls.Experiences;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class ChannelNodeItemViewModel : LannoliaJsEventHandler
    {
        private readonly IBrowserService _browserService;

        private readonly IDateTimeService _dateTimeService;

        private readonly IFileStorageService _fileStorageService;

        private readonly ISelectionTrackingService _selectionTrackingService;

        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;

        private ChannelNodeModel _channelNode;

        private string _extract;

        private string _fileFormatCannotBePreviewed;

        private bool _isEmpty;

        private bool _isShowAlertAboutNonShareableItemsInsideCollection;

        private UploadStatusEnum _uploadStatus;

        private bool _selectedAssetIsVisible;

        /// <summary>
        /// The open preview window, or null when none has been opened; TickCheckboxCommandExecuted
        /// closes and disposes it through this reference.
        /// </summary>
        private SingleAssetView _assetDialog;

        private bool _isPhotoAssetVisible;

        private bool _isVideoAssetVisible;

        private bool _isAudioAssetVisible;

        private bool _isDocumentAssetVisible;

        private bool _assetCanBePreviewed;

        private string _channelNodeTitle;

        private string _hereText;

        private string _addItemButtonText;

        private string _itemCannotBeSharedText;

        public ChannelNodeItemViewModel(IBrowserService browserService,
            IDateTimeService dateTimeService,
            ISelectionTrackingService selectionTrackingService,
            IFileStorageService fileStorageService,
            ILannoliaApiLogicService lannoliaApiLogicService,
            ChannelNodeModel channelNode,
            ILoggerService loggerService,
            ITelemetryService telemetryService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory) : base(lannoliaApiLogicService, channelNodeItemViewModelFactory, loggerService, browserService, telemetryService)
        {
            // The selection tracking service must be assigned before the IsChecked initialisation
            // further down, which reads it.
            _selectionTrackingService = selectionTrackingService;
            _fileStorageService = fileStorageService;
            ChannelNode = channelNode;
            // Without this the IsChecked setter ignores every change, because ChangeNodeItemState
            // returns at once when it is false.
            IsEnabledCheckStatusChange = true;
            SelectedAssetIsVisible = false;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _dateTimeService = dateTimeService;
            _browserService = browserService;

            // When ChannelNode is null or NullSearchObject is true, AssetClickCommand stays null,
            // so clicking the item does nothing.
            if (ChannelNode?.NullSearchObject == false)
                AssetClickCommand = new RelayCommand<MouseButtonEventArgs>(OpenAssetCommandExecuted, OpenAssetCommandCanExecute);

           

            OpenPreviewFileLinkCommand = new RelayCommand(OpenPreviewFileLinkCommandExecuted);

            Extract = channelNode?.Extract;

            TickCheckboxCommand = new RelayCommand<MouseButtonEventArgs>(TickCheckboxCommandExecuted);

            // Writes the model field directly rather than through IsChecked, so restoring a
            // remembered selection does not run ChangeNodeItemState or tell the tracking service
            // again; user collections keep whatever state the model already holds.
            if (ChannelNode?.IsUserCollection == false)
                _channelNode.IsChecked = _selectionTrackingService?.IsSelected(this) ?? false;

            SetChannelNodeTitle();
        }

        public SingleAssetView AssetDialog
        {
            get => _assetDialog;
            set => Set(ref _assetDialog, value);
        }

        public string Extract
        {
            get => _extract;
            set => Set(ref _extract, value);
        }

        public ChannelNodeModel ChannelNode
        {
            get => _channelNode;
            set => Set(ref _channelNode, value);
        }

        public string AddItemButtonText
        {
            // Compares the type case-insensitively with the Page enum name: pages get AddPage in
            // experience mode and SelectPage otherwise, and every other type gets AddItem.
            get
            {
                if (ChannelNode.Type.ToLower().Equals(AssetType.Page.ToString().ToLower()))
                {
                    return IsExperienceAsset ? Resources.AddPage : Resources.SelectPage;
                }

                return Resources.AddItem;
            }

            set => Set(ref _addItemButtonText, value);
        }

        public string ItemCannotBeSharedText
        {
            get => Resources.DefaultNonShareableMessage;
            set => Set(ref _itemCannotBeSharedText, value);
        }

        public ICommand AssetClickCommand { get; }

        public ICommand OpenPreviewFileLinkCommand { get; }

        public ICommand TickCheckboxCommand { get; }

        public bool IsPhotoAssetVisible
        {
            get => _isPhotoAssetVisible;
            set => Set(ref _isPhotoAssetVisible, value);
        }

        public string ChannelNodeTitle
        {
            get => _channelNodeTitle;
            set => Set(ref _channelNodeTitle, value);
        }
        
        public string FileFormatCannotBePreviewed
        {
            // Rebuilt from the resource on every read. For extensions in the iOS list, everything
            // from the last '.' onward is cut, so a message ending in a period loses only that
            // period; HereText returns an empty string for the same extensions. The resource must
            // contain a '.' for Remove to succeed.
            get
            {
                _fileFormatCannotBePreviewed = Resources.FileFormatCannotBePreviewed;
                if (LannoliaFileExtensionHelper.IosFileExtensions.Contains(ChannelNode.Extension))
                {
                    _fileFormatCannotBePreviewed = _fileFormatCannotBePreviewed.Remove(_fileFormatCannotBePreviewed.LastIndexOf('.'));
                }

                return _fileFormatCannotBePreviewed;
            }
            set => Set(ref _fileFormatCannotBePreviewed, value);
        }

        public bool AssetCanBePreviewed
        {
            get => _assetCanBePreviewed;
            set => Set(ref _assetCanBePreviewed, value);
        }

        public bool IsVideoAssetVisible // Video asset
        {
            get => _isVideoAssetVisible;
            set => Set(ref _isVideoAssetVisible, value);
        }

        public bool IsAudioAssetVisible // Audio asset
        {
            get => _isAudioAssetVisible;
            set => Set(ref _isAudioAssetVisible, value);
        }

        public bool IsDocumentAssetVisible // Document asset
        {
            get => _isDocumentAssetVisible;
            set => Set(ref _isDocumentAssetVisible, value);
        }

        public bool SelectedAssetIsVisible
        {
            get => _selectedAssetIsVisible;
            set => Set(ref _selectedAssetIsVisible, value);
        }

        public UploadStatusEnum UploadStatus
        {
            get => _uploadStatus;
            set
            {
                Set(ref _uploadStatus, value);
                // IsCheckboxVisible is computed rather than stored, so bindings re-read it only
                // when a change is raised explicitly.
                RaisePropertyChanged(() => IsCheckboxVisible);
            }
        }

        public void OnSingleAssetViewClosed()
        {
               // Undoes OpenAsset, which disabled the main view model before showing the dialog,
               // and rebuilds the title in case SetAssetCanBePreviewedToFalse replaced it.
               SelectedAssetIsVisible = false;
               MainViewModel.IsPluginEnabled = true;
               SetChannelNodeTitle();
        }

        public bool IsEnabledCheckStatusChange { get; set; }

        public string LastUpdateTime
        {
            get
            {
                if (!ChannelNode.UpdatedAt.HasValue)
                {
                    return string.Empty;
                }

                // Example: Now is 12:10 and UpdatedAt is 12:00, so the 10-minute span is formatted
                // by ToFormattedString into the TimeAgo pattern. A timestamp in the future gives a
                // negative span and shows JustNow.
                var timeSpan = _dateTimeService.Now - ChannelNode.UpdatedAt.Value;

                if (timeSpan < new TimeSpan(0))
                {
                    return Resources.JustNow;
                }

                return string.Format(Resources.TimeAgo, timeSpan.ToFormattedString());
            }
        }

        public bool? IsChecked
        {
            get => _channelNode.IsChecked;
            // The setter may store something other than the value given: ChangeNodeItemState can
            // turn true or null into false, so a read right after a write can differ.
            set => ChangeNodeItemState(value);
        }

        /// <summary>
        /// When true, a null (indeterminate) check value is kept; otherwise ChangeNodeItemState
        /// turns null into false.
        /// </summary>
        public bool IsReturningToCollection { get; set; }

        public string HereText
        {
            get
            {
                if (LannoliaFileExtensionHelper.IosFileExtensions.Contains(ChannelNode.Extension))
                {
                    _hereText = string.Empty;
                    return _hereText;
                }

                _hereText = Resources.Here.ToLower() + ".";

                return _hereText;
            }
            set => Set(ref _hereText, value);
        }

        public bool IsShowAlertAboutNonShareableItemsInsideCollection
        {
            get
            {
                // The stored flag alone does not show the alert; the item must also be checked,
                // and a null check state counts as unchecked.
                if (_isShowAlertAboutNonShareableItemsInsideCollection)
                    return IsChecked.GetValueOrDefault();
                else
                    return false;
            }
            set => Set(ref _isShowAlertAboutNonShareableItemsInsideCollection, value);
        }

        public string PreviewBrowserLink =>
            !ChannelNode.IsUri
                ? ChannelNode.PreviewType == ChannelNodeModelPreviewType.MyUpload
                    ? $"https://{_lannoliaApiLogicService.Organization}.lannolia.biz/webapp2/personalize/uploads/{ChannelNode.EncodedPath}/{ChannelNode.NodeId}?materialisedPath={HttpUtility.UrlEncode(ChannelNode.MaterialisedPath)}"
                    : ChannelNode.PreviewType == ChannelNodeModelPreviewType.CollectionItem
                        ? $"https://{_lannoliaApiLogicService.Organization}.lannolia.biz/content/collections/{ChannelNode.ParentChannelNodeId}/{ChannelNode.NodeId}"
                        : ChannelNode.PreviewType == ChannelNodeModelPreviewType.Collection
                            ? $"https://{_lannoliaApiLogicService.Organization}.lannolia.biz/content/collections/{ChannelNode.NodeId}"
                            : ChannelNode.PreviewType == ChannelNodeModelPreviewType.ExperienceChannel
                                ? $"https://{_lannoliaApiLogicService.Organization}.lannolia.biz/webapp2/content/channel-template/{ChannelNode.ParentChannelNodeId}/{AppLinkId}"
                                : ChannelNode.PreviewType == ChannelNodeModelPreviewType.SearchV3
                                ? $"https://{_lannoliaApiLogicService.Organization}.lannolia.biz/webapp2/results?slug={ChannelNode.Slug}"
                                : $"https://{_lannoliaApiLogicService.Organization}.lannolia.biz/content/channels/{ChannelNode.ChannelId}/{ChannelNode.ParentChannelNodeId}/{ChannelNode.AssetId}"
                : ChannelNode.Url;

        /// <summary>
        /// Only Search and SearchV3 previews get an image, taken from the SearchIcons folder next
        /// to the assembly; all others get an empty string.
        /// </summary>
        public string PreviewSearchImage => ChannelNode.PreviewType == ChannelNodeModelPreviewType.Search || ChannelNode.PreviewType == ChannelNodeModelPreviewType.SearchV3 ? GetSearchPreviewImage() : string.Empty;

        public string PreviewSource =>
            (ChannelNode.IsFolderOrSmartFolder || ChannelNode.IsUri || ChannelNode.IsAlbum) && ChannelNode.IsDefaultFolderIcon
                ? GetDefaultIconUrl()
                : _fileStorageService.GetAsset(ChannelNode.PreviewUrl) ?? GetDefaultIconUrl();

        public bool IsShareable => ChannelNode.IsShareable;

        /// <summary>
        /// A missing ExpiresAt means never expired; the comparison is strict, so an item expiring
        /// exactly now is not yet expired.
        /// </summary>
        public bool IsExpired => ChannelNode.ExpiresAt.HasValue && ChannelNode.ExpiresAt < _dateTimeService.Now;

        public bool IsCheckboxVisible =>
            !ChannelNode.IsArchived && IsShareable && !IsExpired && !ChannelNode.IsFolderOrSmartFolder && !ChannelNode.IsUri && (!ChannelNode.IsUserCollection || IsChecked.GetValueOrDefault() || !IsChecked.HasValue);

        public bool IsEmpty
        {
            get => _isEmpty;
            set => Set(ref _isEmpty, value);
        }

        public List<string> CollectionThumbnailUrls { get; set; }

        public bool IsExperienceAsset { get; set; }

        public string LinkId { get; set; }

        public string AppLinkId { get; set; }

        public string PdfFileLink { get; set; }

        public async Task<string> GetPdfBase64()
        {
            // LoadImage yields a local file path, which is read fully into memory and encoded.
            // PdfFileLink must already be set by GetAssetViewsLinks.
            return Convert.ToBase64String(System.IO.File.ReadAllBytes(await _lannoliaApiLogicService.LoadImage(PdfFileLink)));
        }

        public void UpdatePreviewSource()
        {
            // PreviewSource is computed, so views re-read it only when this is raised, for example
            // after the file storage copy becomes available.
            RaisePropertyChanged(() => PreviewSource);
        }

        /// <summary>
        /// Resolved from the locator on every access, so it always refers to the current window's
        /// main view model.
        /// </summary>
        private MainViewModel MainViewModel => ViewModelLocator.GetCurrentWindowMainViewModel();

        private void ChangeNodeItemState(bool? value)
        {
            if (!IsEnabledCheckStatusChange)
            {
                return;
            }

            // Example: a user clicks the checkbox of an archived node that is unchecked. The
            // evaluated value true differs from the stored false, the archived rule turns it into
            // false, and false is stored again. The notifications still fire, so the bound
            // checkbox snaps back to unchecked.
            var isCheckedEvalValue = value;

            if (!IsReturningToCollection && !value.HasValue)
            {
                isCheckedEvalValue = false;
            }

            // The comparison uses the value before the eligibility rules below, so a refused check
            // still reaches the notifications.
            if (isCheckedEvalValue != _channelNode.IsChecked)
            {
                if (value.HasValue)
                {
                    if (value.GetValueOrDefault())
                    {
                        if (ChannelNode.IsFolderOrSmartFolder || ChannelNode.IsUri || !IsShareable || ChannelNode.IsArchived ||
                            UploadStatus != UploadStatusEnum.None || IsExpired || ChannelNode.IsUserCollection)
                        {
                            isCheckedEvalValue = false;
                        }
                    }
                }

                _channelNode.IsChecked = isCheckedEvalValue;
                // Tracking is informed before the property notifications, so anything that reacts
                // to them already sees the updated selection.
                NotifyOfSelectionChange();
                RaisePropertyChanged(() => IsChecked);
                RaisePropertyChanged(() => IsCheckboxVisible);
                RaisePropertyChanged(() => IsShowAlertAboutNonShareableItemsInsideCollection);
            }
        }

        private string GetSearchPreviewImage() => $"{PathHelper.GetAssemblyLocation()}\\Resources\\SearchIcons\\{GetIconName()}.png";
 
        private void OpenPreviewFileLinkCommandExecuted()
        {
            // Valid or invalid, a message is sent first so listeners can react; an invalid link
            // stops here without opening a browser.
            var isUrlValid = Uri.IsWellFormedUriString(PreviewBrowserLink, UriKind.Absolute);
           
            if(isUrlValid)
                Messenger.Default.Send(new ValidUrlFormatMessage());
            else
            {
                Messenger.Default.Send(new InvalidUrlFormatMessage());
                return;
            }

            _browserService.OpenBrowser(PreviewBrowserLink);
        }

        private void NotifyOfSelectionChange()
        {
            // Experience assets are never reported to the selection tracking service or the
            // checkbox message.
            if (IsExperienceAsset)
                return;

            // Null counts as selected. Selection passes this view model, while deselection passes
            // only the model and also broadcasts the node id.
            if (_channelNode.IsChecked.GetValueOrDefault() || !_channelNode.IsChecked.HasValue)
            {
                _selectionTrackingService?.ItemSelected(this);
            }
            else
            {
                _selectionTrackingService?.ItemDeselected(ChannelNode);
                Messenger.Default.Send(new CheckboxCheckedMessage {Id = ChannelNode.NodeId});
            }
        }

        private string GetDefaultIconUrl() => $"{PathHelper.GetAssemblyLocation()}\\Resources\\DefaultIcons\\{GetIconName()}.png";

        private string GetIconName()
        {
            // Starts from the raw type, maps it, then applies overrides in order, so a later
            // override wins: a 3D node whose type is "url" ends up as "url".
            var iconName = ChannelNode.Type;

            // Get icon name based on ChannelNode type
            iconName = GetIconNameBasedOnChannelNodeType(iconName);

            // Some special icons exists
            if (ChannelNode.IsUserCollection)
            {
                // A null collection list or no collection with this node id leaves the icon
                // unchanged. This method only ever sets IsEmpty to true.
                var userCollection = MainViewModel.TabsControlViewModel.CollectionsTabViewModel.CollectionModels?.FirstOrDefault(c => c.Id == ChannelNode.NodeId);

                if (userCollection?.ItemsCount == 0)
                {
                    iconName = "emptyCollection";
                    IsEmpty = true;
                }
            }

            if (ChannelNode.Is3D)
            {
                iconName = "3D";
            }

            if (ChannelNode.Type.ToLower().Equals("url"))
            {
                iconName = "url";
            }

            return iconName;
        }

        private string GetIconNameBasedOnChannelNodeType(string iconName)
        {
            // Parses case-insensitively; unknown types and recognised types other than the three
            // below return the incoming name unchanged, e.g. "Collection" becomes "folder" and
            // "video" stays "video".
            if (Enum.TryParse(ChannelNode.Type, true, out ChannelNodeType nodeType))
            {
                switch (nodeType)
                {
                    case ChannelNodeType.Collection:
                        return "folder";

                    case ChannelNodeType.SmartCollection:
                        return "smartFolder";

                    case ChannelNodeType.Document:
                        return GetIconNameBasedOnDocumentType(iconName);
                }
            }

            return iconName;
        }

        private string GetIconNameBasedOnDocumentType(string iconName)
        {
            // Example: extension "XLSX" parses as Xlsx and gives "excel"; an unknown extension
            // keeps the name passed in, which is the node's raw type.
            if (Enum.TryParse(ChannelNode.Extension, true, out DocumentType documentType))
            {
                switch (documentType)
                {
                    case DocumentType.Xls:
                    case DocumentType.Xlsx:
                        return "excel";

                    case DocumentType.Ibooks:
                        return "ibooks";

                    case DocumentType.Pdf:
                        return "pdf";

                    case DocumentType.Ppt:
                    case DocumentType.Pptx:
                        return "presentation";

                    case DocumentType.Epub:
                        return "epub";

                    case DocumentType.Dwg:
                        return "dwg";
                }
            }

            return iconName;
        }

        /// <summary>
        /// Archived items, folders, user collections and items with an upload in progress cannot be
        /// opened.
        /// </summary>
        private bool OpenAssetCommandCanExecute(MouseButtonEventArgs args) => !ChannelNode.IsArchived && !ChannelNode.IsFolderOrSmartFolder && !ChannelNode.IsUserCollection && UploadStatus == UploadStatusEnum.None;

        public bool OpenAsset()
        {
            // The helper shows its own warning when the WebView2 runtime is missing, and nothing
            // opens.
            if (WebBrowserHelper.ShowWarningIfWebView2RuntimeNotInstalled())
            {
                return false;
            }

            AssetCanBePreviewed = true;

            // URL assets open in the external browser and return false, as no dialog is shown.
            if (ChannelNode.Type.ToLower().Equals(AssetType.Url.ToString().ToLower()))
            {
                _browserService.OpenBrowser(ChannelNode.Url);
            }
            else
            {
                IsSpinnerVisible = true;
                
                // Asset preview
                IsPhotoAssetVisible = false;
                IsVideoAssetVisible = false;
                IsAudioAssetVisible = false;
                IsDocumentAssetVisible = false;
                IsPageAssetVisible = false;

                // Removing before adding keeps a single subscription of the handler, however often
                // the item is opened.
                AssetsSelectionChanged -= MainViewModel.ExperienceChannelAssetsSelectionChanged;
                AssetsSelectionChanged += MainViewModel.ExperienceChannelAssetsSelectionChanged;
               
                switch (ChannelNode.Type.ToLower())
                {
                    // Video
                    case "video":
                        IsVideoAssetVisible = true;
                        break;

                    // Photo
                    case "photo":
                        IsPhotoAssetVisible = true;
                        break;

                    // Audio
                    case "audio":
                        IsAudioAssetVisible = true;
                        break;

                    // Document
                    case "document":
                        IsDocumentAssetVisible = true;
                        break;

                    // Page
                    case "page":
                        IsPageAssetVisible = true;
                        break;
                }
                // The dialog binds to this instance, so the visibility flags set above decide
                // which asset control it shows.
                AssetDialog = new SingleAssetView
                {
                    DataContext = this,
                };

                // The main view model stays disabled until OnSingleAssetViewClosed; ShowDialog
                // blocks until the window closes, and a null result counts as false.
                MainViewModel.IsPluginEnabled = false;
                return AssetDialog.ShowDialog() ?? false;
            }

            return false;
        }

        public async Task<bool> GetAssetViewsLinks()
        {
            // Every path returns true; whether a preview is possible is reported through
            // AssetCanBePreviewed instead.
            if (LannoliaFileExtensionHelper.UnsupportedFileExtensions.Contains(ChannelNode.Extension) || LannoliaFileExtensionHelper.IosFileExtensions.Contains(ChannelNode.Extension))
            {
                SetAssetCanBePreviewedToFalse();
                return true;
            }

            if (ChannelNode.Type.ToLower().Equals(AssetType.Page.ToString().ToLower()))
            {
                // Page links are built from the current session's organization and asset id, with
                // no API call.
                ChannelNode.Downloadlink = $"https://{SessionRepository.CurrentSession.Organization}.lannolia.biz/page/#/{ChannelNode.AssetId}"; // This is the downloadlink of page assets
                return true;
            }

            if (ChannelNode?.AssetViewHref == null)
            {
                // The asset is fetched here only when the view link is missing, and again below if
                // the download link is empty.
                var asset = await _lannoliaApiLogicService.GetAsset(ChannelNode?.AssetId);
                ChannelNode.AssetViewHref = asset.AssetView?.Href;
            }

            if (ChannelNode?.Downloadlink.IsNullOrEmpty() == true)
            {
                var asset = await _lannoliaApiLogicService.GetAsset(ChannelNode?.AssetId);
                if (asset.DownloadLink != null)
                {
                    ChannelNode.Downloadlink = asset.DownloadLink;
                }
                else
                {
                    // Falls back to the V2 asset call when the first response has no download
                    // link; a null V2 result leaves the link null.
                    var assetV2Model = await _lannoliaApiLogicService.GetAssetV2(ChannelNode?.AssetId);
                    ChannelNode.Downloadlink = assetV2Model?.DownloadUrl;
                }
            }

            // Check if the pdfFilelink of document is not empty for supported document types
            if (ChannelNode.Type.ToLower().Equals(AssetType.Document.ToString().ToLower()))
            {
                var assetViews = await _lannoliaApiLogicService.GetAssetViews(ChannelNode.AssetViewHref);
                // Takes the first URL of the first presentation whose type is exactly "processed";
                // any missing step in the chain leaves PdfFileLink null.
                PdfFileLink = assetViews?.AssetViewsModel?.Presentations?.Find(x => x.Type.Equals("processed"))?.Urls[0];

                // Asset can't be previewed because we don't support the document file type for preview
                if (PdfFileLink == null)
                {
                    SetAssetCanBePreviewedToFalse();
                    return true;
                }
            }

            return true;
        }

        public void OpenAssetCommandExecuted(MouseButtonEventArgs args)
        {
            // Marking the mouse event handled stops it from bubbling on to parent elements.
            args.Handled = true;
            OpenAsset();
        }

        /// <summary>
        /// Closes the asset preview and selects the item
        /// </summary>
        /// <param name="args">Item that requests to close the asset preview</param>
        private void TickCheckboxCommandExecuted(MouseButtonEventArgs args)
        {
            if (!(AssetDialog is null))
            {
                // The window is closed, its asset control disposed and its close handling run
                // before the item is checked.
                AssetDialog.Close();
                AssetDialog.AssetControl.Dispose();
                AssetDialog.SingleAssetViewClose();
                // Goes through ChangeNodeItemState, so an ineligible item still ends up unchecked.
                IsChecked = true;
            }
        }

        private void SetChannelNodeTitle()
        {
            // Nothing is set when the type is null, leaving the previous title.
            if (ChannelNode?.Type != null)
            {
                if (ChannelNode.PreviewType == ChannelNodeModelPreviewType.SearchV3)
                {
                    // SearchV3 results prefer OriginalName and fall back to Title when it is null.
                    ChannelNodeTitle = RemoveExtensionForPageAndUrl(ChannelNode.OriginalName ?? ChannelNode.Title);
                }
                else
                {
                    ChannelNodeTitle = RemoveExtensionForPageAndUrl(ChannelNode.Title);
                }
            }
        }

        private string RemoveExtensionForPageAndUrl(string channelNodeTitle)
        {
            // Only page and URL titles lose their extension; all other titles are returned as
            // given.
            var isPageOrUrl = ChannelNode.Type.ToLower().Equals(AssetType.Page.ToString().ToLower()) ||
                              ChannelNode.Type.ToLower().Equals(AssetType.Url.ToString().ToLower());

            if(!isPageOrUrl)
                return channelNodeTitle;

            return RemoveExtension(channelNodeTitle);
        }
        
        private static string RemoveExtension(string title)
        {
            // Requiring index > 0 keeps titles that only start with a dot: "Report.page" becomes
            // "Report", ".draft" is unchanged and "a.b.c" becomes "a.b".
            var index = title.LastIndexOf(".");
            if (index > 0)
            {
                title = title.Substring(0, index);
            }

            return title;
        }

        private void SetAssetCanBePreviewedToFalse()
        {
            // Also hides the loading spinner and swaps in a fixed title; OnSingleAssetViewClosed
            // rebuilds the real title later.
            AssetCanBePreviewed = false;
            IsSpinnerVisible = false;
            ChannelNodeTitle = Resources.FileWhichCannotBePreviewedTitle;
        }
    }
}
