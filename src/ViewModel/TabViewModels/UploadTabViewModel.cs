/*
 * Drives the uploads tab of the add-in: it lists the user's personal uploads as a folder tree with
 * a breadcrumb, and uploads files picked in a dialog or dropped onto the tab. Initialize loads
 * every node of the uploads collection once into AllChannelNodes. Folder navigation then filters
 * that list by materialised path instead of calling the API again. Each upload runs concurrently:
 * a file either becomes an asset at once or returns a ticket that a TicketTimer polls. Rows that
 * are still uploading or processing are kept in UploadingChannelNodes and
 * TemporaryChannelNodeModels so they survive navigation and reloads, and the repository keeps
 * ticket ids until processing ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels.Abstractions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels
{
    /// <summary>
    /// View model that keeps the visible rows (ChannelNodes), the breadcrumb (PathNodes) and the
    /// upload state in step. Dispose must be called to detach the logout handler that the
    /// constructor attaches.
    /// </summary>
    public class UploadTabViewModel : BaseTabViewModel, IDisposable
    {
        #region Properties

        private readonly IChannelNodeItemViewModelFactory _channelNodeItemViewModelFactory;
        private readonly IOpenFileDialogService _openFileDialogService;
        private readonly ILannoliaDataRepository _lannoliaDataRepository;
        private readonly IDeviceEventTrackingService _deviceEventTrackingService;
        private readonly ITicketTimerFactory _ticketTimerFactory;
        private readonly IUploadValidationService _uploadValidationService;
        /// <summary>
        /// Timers owned by this view model, one per ticket still processing. Entries are removed
        /// when their ticket ends, and all are disposed by CleanTicketTimers on cleanup or logout.
        /// </summary>
        private readonly List<TicketTimer> _ticketTimers = new List<TicketTimer>();
        /// <summary>
        /// Shared queue through which preview loading for finished assets is enqueued and awaited.
        /// </summary>
        private readonly TaskQueue _linkRequestsQueue = new TaskQueue();

        private ObservableCollection<NodeIdTitleModel> _pathNodes;
        private ObservableCollection<NodeIdTitleModel> _visiblePathNodes;

        public UploadTabViewModel(
            ILannoliaApiLogicService lannoliaApiLogicService,
            IOpenFileDialogService openFileDialogService,
            IUploadValidationService uploadValidationService,
            IChannelNodeItemViewModelFactory channelNodeItemViewModelFactory,
            ISelectionTrackingService selectionTrackingService,
            ILoggerService loggerService,
            ITelemetryService telemetryService,
            IPerformanceCounterService performanceCounterService,
            ITicketTimerFactory ticketTimerFactory,
            ILannoliaDataRepository lannoliaDataRepository,
            NoInternetConnectionViewModel noInternetConnectionViewModel,
            IDeviceEventTrackingService deviceEventTrackingService)
            : base(lannoliaApiLogicService, selectionTrackingService, loggerService, performanceCounterService,
                  telemetryService)
        {
            _openFileDialogService = openFileDialogService;
            _uploadValidationService = uploadValidationService;
            _ticketTimerFactory = ticketTimerFactory;
            _lannoliaDataRepository = lannoliaDataRepository;
            _channelNodeItemViewModelFactory = channelNodeItemViewModelFactory;
            _deviceEventTrackingService = deviceEventTrackingService;
            NoInternetConnectionViewModel = noInternetConnectionViewModel;


            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();
            // The breadcrumb starts with a single "My Files" crumb that has no NodeId, so
            // GetMaterialisedPath resolves it to the root path "/".
            PathNodes = new ObservableCollection<NodeIdTitleModel>
            {
                new NodeIdTitleModel
                {
                    Title = Resources.MyFiles
                }
            };

            // Browsing is disabled while the no-connection view reports the network as gone; drag
            // and drop has no such guard.
            BrowseClickCommand = new RelayCommand(BrowseClickCommandExecuted, () => !NoInternetConnectionViewModel.IsNetworkGone);
            DropCommand = new RelayCommand<DragEventArgs>(OnDrop);
            DragEnterCommand = new RelayCommand(OnDragEnter);
            DragLeaveCommand = new RelayCommand(OnDragLeave);
            OpenFolderCommand = new RelayCommand<string>(OpenFolder, OpenFolderCommandCanExecute);
            ReturnToFolderCommand = new RelayCommand<string>(ReturnToFolderCommandExecuted, ReturnToFolderCommandCanExecute);
            UploadingChannelNodes = new List<ChannelNodeModel>();
            AssetFailedByInternetConnection = new List<string>();

            // Lets a logout stop every ticket poll and clear the stored processing files; Dispose
            // detaches the handler again.
            _lannoliaApiLogicService.ApiService.UserLoggedOut += ApiServiceUserLoggedOut;
        }

        public void Dispose()
        {
            _lannoliaApiLogicService.ApiService.UserLoggedOut -= ApiServiceUserLoggedOut;
        }

        public List<ChannelNodeModel> AllChannelNodes { get; set; }

        private bool _isDraggingOver;
        public bool IsDraggingOver
        {
            get => _isDraggingOver;
            set => Set(ref _isDraggingOver, value);
        }

        /// <summary>
        /// Determines if one of the children is hovered. This it to determine the background color of the
        /// parent channelNodes
        /// </summary>
        public bool HasHoveredFolder => ChannelNodes.Any(c => c.ChannelNode.IsHoveredFolder);


        public RelayCommand BrowseClickCommand { get; set; }
        public ICommand DropCommand { get; set; }
        public ICommand DragEnterCommand { get; set; }
        public ICommand DragLeaveCommand { get; set; }
        public ICommand OpenFolderCommand { get; }
        public ICommand ReturnToFolderCommand { get; }

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        public NoInternetConnectionViewModel NoInternetConnectionViewModel { get; set; }

        /// <summary>
        /// True while any visible row is still uploading or waiting for server-side processing;
        /// callers raise its change by hand after status changes.
        /// </summary>
        public bool IsUploading => ChannelNodes.Any(x => x.UploadStatus == UploadStatusEnum.Uploading || x.UploadStatus == UploadStatusEnum.Processing);
        /// <summary>
        /// Holds the row list while uploads are running, so that Initialize can put it back instead
        /// of reloading from the API. It is assigned the same instance as ChannelNodes, so changes
        /// to one show in the other.
        /// </summary>
        public ObservableCollection<ChannelNodeItemViewModel> TemporaryChannelNodeModels { get; set; }
        /// <summary>
        /// Models of files sent to the server but not yet finished. Folder navigation recreates
        /// their rows by matching materialised paths.
        /// </summary>
        public List<ChannelNodeModel> UploadingChannelNodes { get; set; }
        /// <summary>
        /// Paths of files whose upload returned nothing while the connectivity check reported no
        /// network.
        /// </summary>
        public List<string> AssetFailedByInternetConnection { get; set; }

        private string _usedSpaceInfo;
        public string UsedSpaceInfo
        {
            get => _usedSpaceInfo;
            set => Set(ref _usedSpaceInfo, value);
        }

        /// <summary>
        /// The empty-state panel is shown only after loading has finished, so an empty list does
        /// not flash it during the spinner.
        /// </summary>
        public bool IsEmptyStateVisible => IsChannelNodesEmpty && !IsSpinnerVisible;

        public override bool IsSpinnerVisible
        {
            get => base.IsSpinnerVisible;
            set
            {
                // Raising IsEmptyStateVisible here keeps the empty-state panel in step with every
                // spinner change, since that property depends on the spinner.
                base.IsSpinnerVisible = value;
                RaisePropertyChanged(() => IsEmptyStateVisible);
            }
        }

        private bool _isInsideFolder;

        public bool IsInsideFolder
        {
            get => _isInsideFolder;
            set => Set(ref _isInsideFolder, value);
        }

        /// <summary>
        /// Determines if the three dots are visible
        /// </summary>
        public bool AreThreeDotsVisible => PathNodes.Count > VisiblePathNodes.Count;
        public ObservableCollection<NodeIdTitleModel> PathNodes
        {
            get => _pathNodes;
            set
            {
                Set(ref _pathNodes, value);
                // Visible crumbs are recomputed from the new list, and that setter in turn
                // refreshes AreThreeDotsVisible.
                VisiblePathNodes = _pathNodes.GetVisiblePathNodes(TabWidth);
            }
        }

        public string FolderName { get; set; }
        public string MyUploadsCollectionId { get; set; }
        /// <summary>
        /// Null when fewer than two crumbs exist; for example, with crumbs [My Files, A, B] it is
        /// A.
        /// </summary>
        public NodeIdTitleModel PenultimatePathNode => PathNodes.ElementAtOrDefault(PathNodes.Count - 2);
        public NodeIdTitleModel LastPathNode => PathNodes.LastOrDefault();

        /// <summary>
        /// If you are in the base folder then the title must be You haven't uploaded any folder
        /// else if it's inside the folder the title must be "Folder X is empty"
        /// </summary>
        public string EmptyTitle
        {
            get
            {
                return IsInsideFolder ?
                    string.Format(Resources.FolderIsEmpty, FolderName) : Resources.YouHaveNotUploadedAnyContent;
            }
        }

        public ObservableCollection<NodeIdTitleModel> VisiblePathNodes
        {
            get => _visiblePathNodes;
            set
            {
                Set(ref _visiblePathNodes, value);
                // The dots flag derives from both crumb lists, so it must be raised whenever the
                // visible subset is replaced.
                RaisePropertyChanged(() => AreThreeDotsVisible);
            }
        }

        #endregion

        public void ClearFailedChannelNodes()
        {
            // The ToList snapshot is needed because removing items from the ObservableCollection
            // while enumerating it directly would throw.
            foreach (var channelModel in ChannelNodes.Where(x => x.UploadStatus == UploadStatusEnum.Failed)
                         .ToList())
            {
                ChannelNodes.Remove(channelModel);
            }

            RaisePropertyChanged(() => IsChannelNodesEmpty);
        }

        public override void Cleanup()
        {
            // Timers are disposed before the lists are reset, so no ticket callback can update
            // rows that are about to be discarded.
            CleanTicketTimers();
            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>();
            // Rebuilds the same single "My Files" crumb that the constructor creates.
            PathNodes = new ObservableCollection<NodeIdTitleModel>
            {
                new NodeIdTitleModel
                {
                    Title = Resources.MyFiles
                }
            };
            RaisePropertyChanged(() => EmptyTitle);
            base.Cleanup();
        }

        public override async Task Initialize(CancellationToken token)
        {
            // A reload during a drag is skipped so the drop target and its rows stay as they are.
            if (IsDraggingOver)
            {
                return;
            }

            IsInsideFolder = false;

            //we should return the temporary channelnodemodels because when we share a file, and the file or any file are in upload/extraction process they should be in the channelnodemodels property
            if (TemporaryChannelNodeModels?.Count > 0 && IsAnyItemUploading(TemporaryChannelNodeModels))
            {
                ChannelNodes = TemporaryChannelNodeModels;
                return;
            }

            // The timed event is stopped only at the end of a successful run; an exception or
            // cancellation leaves it unlogged.
            _performanceCounterService.StartEvent("Load uploads tab");
            IsSpinnerVisible = true;

            // Data is fetched only for a visible tab; a hidden tab still runs the base
            // initialization and refreshes the used-space text.
            if (IsVisible)
            {
                var userModel = await _lannoliaApiLogicService.GetUserModel();
                if (userModel == null)
                {
                    // A missing user model aborts the load, because the uploads collection id
                    // comes from it.
                    throw new ArgumentNullException(nameof(userModel), "The user model was not retrieved from the API");
                }

                MyUploadsCollectionId = userModel.MyUploadsCollectionId;

                var channelNodes =
                    await _lannoliaApiLogicService.GetChannelNodesForMyUploads(token, MyUploadsCollectionId);
                // A null result is normalised to an empty list so later filtering by path can run
                // without null checks.
                AllChannelNodes = channelNodes ?? new List<ChannelNodeModel>();

                // Previews are requested before the root rows are built, so images can already be
                // available when the rows appear.
                await LoadMyFilesImages();

                if (AllChannelNodes != null)
                {
                    ReturnToMyFiles();
                }

                // Runs after ReturnToMyFiles so that the restored processing rows are inserted at
                // the top of the freshly built root list.
                RestoringProcessingFiles();
            }

            RaisePropertyChanged(() => EmptyTitle);
            await base.Initialize(token);
            IsSpinnerVisible = false;

            await UpdateUsedSpace();
            // Cancellation is checked only after the used space has been updated, so a cancelled
            // load still refreshes that text.
            token.ThrowIfCancellationRequested();

            _performanceCounterService.StopAndLogEvent("Load uploads tab");
        }

        public void UpdateHoveredFolderStyle(ChannelNodeItemViewModel channelNodeItemViewModel, bool isHovered)
        {
            if (channelNodeItemViewModel != null)
            {

                // Only folders and smart folders get the hover flag; passing a file with isHovered
                // true clears its flag instead of setting it.
                channelNodeItemViewModel.ChannelNode.IsHoveredFolder =
                    channelNodeItemViewModel.ChannelNode.IsFolderOrSmartFolder && isHovered;

                RaisePropertyChanged(() => HasHoveredFolder);
            }
        }

        /// <summary>
        /// Builds the used-space label from the user's byte counts, for example, 524,288,000 bytes
        /// used of 5,368,709,120 available gives 500 MB used and 5 GB available.
        /// </summary>
        public async Task UpdateUsedSpace()
        {
            var user = await _lannoliaApiLogicService.GetUserModel();
            var organization = await _lannoliaApiLogicService.GetOrganizationModelAsync();

            // The label is assigned on the UI thread because this method is also awaited from
            // ticket callbacks.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                // The label is blanked when there is no user, when the organization has personal
                // content turned off, or when either byte count is missing.
                if (user is null || !organization.PersonalContentEnabled || !user.AvailableSpace.HasValue ||
                    !user.UsedSpace.HasValue)
                {
                    UsedSpaceInfo = string.Empty;

                    return;
                }

                // Integer division truncates, so 1,610,612,736 bytes become 1536 MB, and
                // GetSpaceText then shows that as 1 GB.
                var availableMeg = user.AvailableSpace / 1024 / 1024;
                var usedMeg = user.UsedSpace / 1024 / 1024;

                // With nothing used yet, only the available space is shown; otherwise the label
                // shows both used and available.
                UsedSpaceInfo = user.UsedSpace == 0 ?
                    string.Format(Resources.Available, GetSpaceText(availableMeg)) :
                    string.Format(Resources.MB_GBofMB_GBUsed, GetSpaceText(usedMeg), GetSpaceText(availableMeg));
                RaisePropertyChanged(() => IsEmptyStateVisible);

            });
        }

        /// <summary>
        /// Shows every file as an uploading row first, marks the invalid ones as failed, and
        /// uploads the valid ones concurrently. The validation result must hold one flag per file,
        /// in the same order as files, because flags, rows and paths are read at the same index.
        /// </summary>
        public async Task UploadFiles(string[] files)
        {
            //set the ErrorMessage to null, it appears from when we upload successfully
            ErrorMessage = null;
            //first parse all files to channelnodemodels
            var channelNodeViewModelList = this.GetChannelNodeViewModelListFromFiles(files);
            //Insert the files with by default upload status "Uploading"
            this.InsertUploadingFiles(channelNodeViewModelList, UploadStatusEnum.Uploading);
            RaisePropertyChanged(() => IsChannelNodesEmpty);
            RaisePropertyChanged(() => IsUploading);
            RaisePropertyChanged(() => IsEmptyStateVisible);
            //save all channelnodemodels in a list, we need it for ok, when other files are added, because the list will clean and we need the items if one of it in uploading process
            TemporaryChannelNodeModels = ChannelNodes;

            //Validate the files if all files are ok or not, if there are some not ok files just take these files out of uploading list
            //The returned object contains an array which says the validation status of each file
            var filesValidationResult = _uploadValidationService.ValidateFiles(files);
            // A single invalid file sets the shared error message, while the valid files in the
            // same batch still upload.
            if (filesValidationResult.IsFileValidationOk.Any(x => x == false))
            {
                ErrorMessage = new ErrorMessage(filesValidationResult.ErrorMessage);
            }


            var uploadFilesTasks = new List<Task>();

            for (var i = 0; i < channelNodeViewModelList.Count; i++)
            {
                var isFileValid = filesValidationResult.IsFileValidationOk[i];
                var channelNodeViewModel = channelNodeViewModelList[i];
                var filePath = files[i];

                var uploadFileTask = this.UploadSingleFileAsync(isFileValid, channelNodeViewModel, filePath);
                uploadFilesTasks.Add(uploadFileTask);
            }

            // The used space and the usage timestamp are updated only after every upload in the
            // batch has ended.
            await Task.WhenAll(uploadFilesTasks.ToArray());
            await UpdateUsedSpace();
            _deviceEventTrackingService.DeviceEventTrackModel.EndUtcTimeUsedPlugin = DateTime.UtcNow;
            RaisePropertyChanged(() => IsUploading);
        }

        /// <summary>
        /// Goes up one breadcrumb level. With two or more crumbs it returns to the penultimate one
        /// if the command allows it; with one crumb or none it returns to My Files directly,
        /// without checking CanExecute.
        /// </summary>
        public override void GoBack()
        {
            if (PathNodes.Count > 1)
            {
                var penultimatePathNode = PathNodes[PathNodes.Count - 2];

                if (this.ReturnToFolderCommandCanExecute(penultimatePathNode.NodeId))
                {
                    this.ReturnToFolderCommand.Execute(penultimatePathNode.NodeId);
                }
            }
            else
            {
                this.ReturnToFolderCommand.Execute(null);
            }
        }

        /// <summary>
        /// New rows are placed directly after the last folder, so folders stay on top and fresh
        /// uploads come before older files. FindIndex returns -1 when nothing matches, so the rows
        /// then go to the front.
        /// </summary>
        private void InsertUploadingFiles(List<ChannelNodeItemViewModel> channelNodeViewModelList, UploadStatusEnum uploadStatus)
        {
            var lastFolder = this.ChannelNodes.LastOrDefault(i => i.ChannelNode.IsFolder);
            var lastFolderIndex =
                this.ChannelNodes.ToList().FindIndex(i => i.ChannelNode.NodeId == lastFolder?.ChannelNode.NodeId);

            foreach (var channelViewModel in channelNodeViewModelList)
            {
                channelViewModel.UploadStatus = uploadStatus;
            }

            this.ChannelNodes.InsertRange(lastFolderIndex + 1, channelNodeViewModelList);
        }

        /// <summary>
        /// Opens a folder from the current list: it rebuilds the rows from the cached nodes whose
        /// path ends at this folder, then re-adds the uploads still pending there. The folder model
        /// has to be looked up before the list is cleared, because it becomes the new crumb.
        /// </summary>
        public void OpenFolder(string nodeId)
        {
            if (string.IsNullOrWhiteSpace(nodeId))
            {
                return;
            }

            var enterdFolder = ChannelNodes.Select(x => x.ChannelNode)
                .FirstOrDefault(x => x.NodeId == nodeId);

            ChannelNodes.Clear();
            IsSpinnerVisible = true;

            // CurrentNodeId holds the opened folder's materialised path, not its bare id, for
            // example "/a/b/" for folder b inside a.
            CurrentNodeId = GetMaterialisedPath(nodeId);
            var channelNodeModels = AllChannelNodes
                .Where(i => i.MaterialisedPath.GetLastNode() == nodeId).ToList();

            // Folders come first, then newer items before older ones, the same order as the root
            // list.
            channelNodeModels = channelNodeModels.OrderByDescending(i => i.IsFolder)
                .ThenByDescending(i => i.CreatedAt).ToList();

            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>(
                channelNodeModels.Select(x => this._channelNodeItemViewModelFactory.Create(x)));

            // Pending uploads whose path ends at this folder get new rows with Processing status,
            // so they do not vanish after navigation.
            var uploadingFiles =
                this.UploadingChannelNodes.Where(c => c.MaterialisedPath.GetLastNode() == CurrentNodeId.GetLastNode())
                    .Select(channelNodeModel => this._channelNodeItemViewModelFactory.Create(channelNodeModel)).ToList();

            this.InsertUploadingFiles(uploadingFiles, UploadStatusEnum.Processing);

            // The crumb is appended only when the opened id matched a row in the previous list.
            if (enterdFolder != null)
            {
                this.FolderName = enterdFolder.Title;
                this.PathNodes.Add(enterdFolder);
                this.IsInsideFolder = enterdFolder.IsFolder;
                this.SetLastPathNode();

                IsSpinnerVisible = false;
                RaisePropertyChanged(() => EmptyTitle);
            }

            VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);
        }

        public string CurrentNodeId { get; set; }
        /// <summary>
        /// Shows the root level. The breadcrumb is emptied, not reset to the My Files crumb, so
        /// GoBack from here executes the return command with null.
        /// </summary>
        public void ReturnToMyFiles()
        {
            PathNodes = new ObservableCollection<NodeIdTitleModel>();
            IsInsideFolder = false;

            ChannelNodes = GetRootChannelNodeItemViewModels();
            SetLastPathNode();
        }

        public override void RegisterEventHandlers()
        {
            base.RegisterEventHandlers();
        }

        #region Private methods

        /// <summary>
        /// Root items are the cached nodes whose materialised path is exactly "/", folders first
        /// and newest first. A null cache is replaced with an empty list.
        /// </summary>
        private ObservableCollection<ChannelNodeItemViewModel> GetRootChannelNodeItemViewModels()
        {
            if (this.AllChannelNodes == null)
            {
                this.AllChannelNodes = new List<ChannelNodeModel>();
            }

            return new ObservableCollection<ChannelNodeItemViewModel>(AllChannelNodes.Where(i => i.MaterialisedPath.Equals("/"))
                .OrderByDescending(i => i.IsFolder).ThenByDescending(i => i.CreatedAt)
                .ToList().Select(x => _channelNodeItemViewModelFactory.Create(x)));
        }

        /// <summary>
        /// Starts preview downloads for every cached node that has a preview URL and a file type
        /// that supports previews, and waits for all of them. Nothing is stored here; the requests
        /// only go through the API service.
        /// </summary>
        private async Task LoadMyFilesImages()
        {
            var loadImageTasks = new List<Task>();

            foreach (var channelNode in AllChannelNodes)
            {
                if (channelNode.PreviewUrl.IsNotNullOrEmpty() && LannoliaFileExtensionHelper.FileHasPreview(channelNode.Title))
                {
                    var loadAssetPreviewTask = _lannoliaApiLogicService.LoadImage(channelNode.PreviewUrl, null, null);
                    loadImageTasks.Add(loadAssetPreviewTask);
                }
            }

            await Task.WhenAll(loadImageTasks.ToArray());
        }

        private bool IsAnyItemUploading(IList<ChannelNodeItemViewModel> channelNodes)
        {
            return channelNodes.Any(x =>
                x.UploadStatus == UploadStatusEnum.Uploading || x.UploadStatus == UploadStatusEnum.Processing);
        }

        private static string GetSpaceText(long? space)
        {
            // Values are in megabytes; 1024 or more is shown in whole gigabytes, for example 2048
            // gives 2 GB, while 1000 stays 1000 MB.
            return space >= 1024 ? string.Format(Resources.GB, space / 1024) : string.Format(Resources.MB, space);
        }

        /// <summary>
        /// Restores the rows of tickets that were still processing when the tab was last loaded,
        /// and starts a new poll for each of them.
        /// </summary>
        private void RestoringProcessingFiles()
        {
            var allProcessingFiles = _lannoliaDataRepository.GetAllProcessingFiles();
            // Rows are inserted at index 0 one by one, so reversing first keeps the stored order:
            // [A, B, C] reversed is [C, B, A], and inserting each at the front yields A, B, C.
            allProcessingFiles.Reverse();

            foreach (var processingFile in allProcessingFiles)
            {
                DispatcherHelper.UIDispatcher.Invoke(() =>
                {
                    // Only the stored id and name are known, so the row is built from those; the
                    // id is the ticket id that TicketTimerProcessingEndedAsync later uses to find
                    // this row.
                    var channelViewModel = _channelNodeItemViewModelFactory.Create(new ChannelNodeModel {
                        Title = processingFile.Name,
                        Type = "photo",
                        NodeId = processingFile.Id
                    });

                    channelViewModel.UploadStatus = UploadStatusEnum.Processing;
                    // TemporaryChannelNodeModels is pointed at the visible list, so this insert
                    // adds the row to ChannelNodes and also keeps it for the next Initialize.
                    TemporaryChannelNodeModels = ChannelNodes;
                    TemporaryChannelNodeModels.Insert(0, channelViewModel);
                });

                StartPollingTicket(processingFile.Id);
            }

            RaisePropertyChanged(() => IsUploading);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The handler is async void, so failures from the upload are logged here instead of being
        /// lost. A cancelled dialog returns null and nothing is uploaded.
        /// </summary>
        private async void BrowseClickCommandExecuted()
        {
            var filePaths = _openFileDialogService.OpenFiles();
            if (filePaths != null)
            {
                try
                {
                    await UploadFiles(filePaths);
                }
                catch (Exception ex)
                {
                    _loggerService.Log(ex, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Uploads one file into the folder shown by the last crumb and moves its row through the
        /// next state. An asset response loads the final row at once, a ticket response starts
        /// polling, and no response marks the row failed.
        /// </summary>
        private async Task UploadSingleFileAsync(bool isFileValid, ChannelNodeItemViewModel channelNodeViewModel,
            string filePath)
        {

            if (!isFileValid)
            {
                // Files that failed validation are marked as failed and not uploaded.
                channelNodeViewModel.UploadStatus = UploadStatusEnum.Failed;
                return;
            }

            // Both the root crumb without NodeId and an empty breadcrumb resolve to the root path
            // "/".
            var channelModel = PathNodes.LastOrDefault() ?? new NodeIdTitleModel() { Title = "My Files" };
            var materialisedPath = GetMaterialisedPath(channelModel.NodeId);
            // CurrentNodeId is captured before the await, since the user may navigate while the
            // file is uploading.
            var oldNodeId = CurrentNodeId;

            channelNodeViewModel.ChannelNode.MaterialisedPath = materialisedPath;
            // The model is tracked while the request runs so navigation can recreate its row.
            UploadingChannelNodes.Add(channelNodeViewModel.ChannelNode);

            //Upload the file to the server
            var assetResponse = await _lannoliaApiLogicService.UploadFile(filePath, materialisedPath);

            if (assetResponse != null)
            {
                if (assetResponse.ResourceType == ResourceType.Asset)
                {
                    // The server id is written onto the existing row so that GetIndexOfChannelNode
                    // can still find it if that row has been recreated.
                    channelNodeViewModel.ChannelNode.NodeId = assetResponse.Id;
                    var newChannelNodeModel = assetResponse.Convert(materialisedPath);
                    newChannelNodeModel.NodeId = assetResponse.Id;

                    UploadingChannelNodes.Remove(channelNodeViewModel.ChannelNode);

                    if (oldNodeId == CurrentNodeId)
                    {
                        await _linkRequestsQueue.Enqueue(() => LoadPreview(newChannelNodeModel, channelNodeViewModel));
                    }
                    else
                    {
                        await _linkRequestsQueue.Enqueue(() => LoadPreview(newChannelNodeModel, channelNodeViewModel));
                    }
                }

                if (assetResponse.ResourceType == ResourceType.Ticket)
                {
                    // The row moves to Processing and is tracked again, now under its ticket id.
                    // The repository entry lets RestoringProcessingFiles show the row after a
                    // reload until the timer reports the end.
                    channelNodeViewModel.UploadStatus = UploadStatusEnum.Processing;
                    UploadingChannelNodes.Remove(channelNodeViewModel.ChannelNode);
                    channelNodeViewModel.ChannelNode.NodeId = assetResponse.Id;

                    StartPollingTicket(assetResponse.Id);

                    _lannoliaDataRepository.AddProcessingFile(new IdNameModel
                    {
                        Id = assetResponse.Id,
                        Name = channelNodeViewModel.ChannelNode.Title,
                        Extension = channelNodeViewModel.ChannelNode.Extension
                    });

                    channelNodeViewModel.UploadStatus = UploadStatusEnum.Processing;
                    UploadingChannelNodes.Add(channelNodeViewModel.ChannelNode);
                }

                return;
            }

            _loggerService.Log("Uploading file: Unexpected server error", LogLevel.Warn);
            channelNodeViewModel.UploadStatus = UploadStatusEnum.Failed;
            UploadingChannelNodes.Remove(channelNodeViewModel.ChannelNode);

            // A null response is treated as a network failure when connectivity is down, with the
            // path kept for a later retry, and as a server error otherwise.
            var networkIsUp = await _lannoliaApiLogicService.ApiService.CheckNetworkConnectivityAsync();
            if (!networkIsUp)
            {
                AssetFailedByInternetConnection.Add(filePath);
            }
            else
            {
                ErrorMessage = new ErrorMessage("Unexpected server error. Please try again later.");
            }
        }

        /// <summary>
        /// Builds the path under which a folder's children live, the folder's own path plus its id
        /// and a slash. For example, folder "b" with path "/a/" gives "/a/b/", while a null or
        /// uncached id gives "/".
        /// </summary>
        private string GetMaterialisedPath(string folderId)
        {
            if (folderId != null)
            {
                var enteredFolder = AllChannelNodes.FirstOrDefault(i => i.NodeId == folderId);

                if (enteredFolder != null)
                {
                    return enteredFolder.MaterialisedPath + enteredFolder.NodeId + "/";
                }
            }

            return "/";
        }

        /// <summary>
        /// Mapping of file to a channelnodemodel for use in the UI
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private List<ChannelNodeItemViewModel> GetChannelNodeViewModelListFromFiles(string[] files)
        {
            // Rows are built from local data only: the file name, the type derived from the path,
            // and the extension without its leading dot. NodeId stays null until the server
            // answers.
            return files.Select(filePath => new ChannelNodeModel
            {
                Title = System.IO.Path.GetFileName(filePath) ?? "",
                Type = LannoliaFileExtensionHelper.GetFileType(filePath),
                Extension = PathHelper.GetExtension(filePath)?.Trim('.'),
                IsShareable = true
            })
            .Select(channelNodeModel =>
            {
                var channelNodeViewModel = _channelNodeItemViewModelFactory.Create(channelNodeModel);
                channelNodeViewModel.UploadStatus = UploadStatusEnum.Uploading;

                return channelNodeViewModel;
            })
            .ToList();
        }

        private void OnDrop(DragEventArgs args)
        {
            // The event is marked handled and the drag highlight is cleared before the data is
            // read, so the highlight goes away even for drops that carry no files.
            args.Handled = true;
            OnDragLeave();

            if (args.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[]) args.Data.GetData(DataFormats.FileDrop);

                if (files != null)
                {
                    // The async lambda logs its own failures, since Invoke does not wait for the
                    // upload to finish.
                    DispatcherHelper.UIDispatcher.Invoke(async () =>
                    {
                        try
                        {
                            await UploadFiles(files);
                        }
                        catch (Exception ex)
                        {
                            _loggerService.Log(ex, LogLevel.Error);
                        }
                    });
                }
            }
        }

        private void OnDragEnter()
        {
            IsDraggingOver = true;
            // The emptiness state is raised again so the view can switch between the drop area and
            // the list while dragging.
            RaisePropertyChanged(() => IsChannelNodesEmpty);
        }

        private void OnDragLeave()
        {
            IsDraggingOver = false;
            RaisePropertyChanged(() => IsChannelNodesEmpty);
        }

        #region ticket time logic

        private void StartPollingTicket(string ticketId)
        {
            var ticketTimer = _ticketTimerFactory.Create(ticketId);
            // The timer comes from the factory. This method only subscribes to its end event and
            // keeps it so it can be disposed later.
            ticketTimer.ProcessingEnded += TicketTimerOnProcessingEnded;

            _ticketTimers.Add(ticketTimer);
        }

        /// <summary>
        /// Async void event handler. A NetworkException skips both removals, so the timer stays in
        /// the list and the stored processing record stays in place.
        /// </summary>
        private async void TicketTimerOnProcessingEnded(
            object sender,
            TicketProcessingEndedEventArgs ticketProcessingEndedEventArgs)
        {
            try
            {
                await this.TicketTimerProcessingEndedAsync(ticketProcessingEndedEventArgs.AssetId, ticketProcessingEndedEventArgs.TicketId, ticketProcessingEndedEventArgs.MaterialisedPath);
                this._ticketTimers.Remove(ticketProcessingEndedEventArgs.Sender);
                this._lannoliaDataRepository.RemoveProcessingFile(ticketProcessingEndedEventArgs.TicketId);
            }
            catch (NetworkException){}
        }

        /// <summary>
        /// Applies the end of one ticket to its row: a failure marks the row failed, and a success
        /// fetches the asset and replaces the row with a loaded preview. A ticket without a tracked
        /// timer only raises IsUploading.
        /// </summary>
        private async Task TicketTimerProcessingEndedAsync(string assetId, string ticketId, string materialisedPath)
        {
            var ticketTimer = _ticketTimers.FirstOrDefault(x => x.TicketId == ticketId);

            if (ticketTimer != null)
            {
                // The visible row is looked up by the ticket id that was stored as its NodeId.
                var channelViewModel = ChannelNodes.FirstOrDefault(x => x.ChannelNode.NodeId == ticketId);

                if (channelViewModel == null)
                {
                    // When the row is not in the current folder, it is rebuilt from the pending
                    // upload with the same materialised path.
                    channelViewModel =
                        _channelNodeItemViewModelFactory.Create(
                            UploadingChannelNodes.FirstOrDefault(n => n.MaterialisedPath == materialisedPath));
                }

                if (channelViewModel != null)
                {
                    if (ticketTimer.IsFailed)
                    {
                        channelViewModel.UploadStatus = UploadStatusEnum.Failed;
                    }
                    else
                    {
                        var assetModel = await _lannoliaApiLogicService.GetAsset(assetId);

                        var channelNode = assetModel.Convert();
                        channelNode.MaterialisedPath = materialisedPath;

                        // Removes the pending model for this path so navigation stops recreating
                        // its processing row.
                        var currentChannelNode = UploadingChannelNodes.FirstOrDefault(n => n.MaterialisedPath == materialisedPath);
                        if (currentChannelNode != null)
                        {
                            UploadingChannelNodes.Remove(currentChannelNode);
                        }

                        // Preview replacement and the used-space refresh touch bound collections,
                        // so both run on the UI thread.
                        await DispatcherHelper.UIDispatcher.Invoke(async () =>
                        {
                            await LoadPreview(channelNode, channelViewModel);
                            await UpdateUsedSpace();
                        });
                    }
                }
            }

            RaisePropertyChanged(() => IsUploading);
        }

        private void ApiServiceUserLoggedOut(object sender, EventArgs e)
        {
            CleanTicketTimers();
            _lannoliaDataRepository.ClearProcessingFiles();
        }

        private void CleanTicketTimers()
        {
            // Each timer is disposed before the list is emptied, so no poll keeps running after
            // cleanup or logout.
            foreach (var ticketTimer in _ticketTimers)
            {
                ticketTimer.Dispose();
            }

            _ticketTimers.Clear();
        }

        #endregion

        private bool OpenFolderCommandCanExecute(string nodeId)
        {
            var channelNodeModel = ChannelNodes.Select(x => x.ChannelNode).FirstOrDefault(x => x.NodeId == nodeId);
            // Only rows in the current list that are folders or smart folders can be opened.
            return channelNodeModel is { IsFolderOrSmartFolder: true };
        }

        /// <summary>
        /// Forbids navigation while loading, and forbids picking the crumb that is already last, as
        /// well as any crumb when the breadcrumb is empty.
        /// </summary>
        private bool ReturnToFolderCommandCanExecute(string nodeId)
        {
            if (IsSpinnerVisible)
            {
                return false;
            }

            if (PathNodes.Any())
            {
                return PathNodes.Last()?.NodeId != nodeId;
            }

            return false;
        }

        private void ReturnToFolderCommandExecuted(string nodeId)
        {
            // Any load still running is cancelled first so that its results cannot overwrite the
            // folder being returned to.
            CancelLoadingChannelNodes();
            ErrorMessage = null;
            IsSpinnerVisible = true;

            if (!string.IsNullOrWhiteSpace(nodeId))
            {
                ReturnToFolderInTheMiddleOfPathNodes(nodeId);
            }
            else
            {
                ReturnToMyFiles();
            }

            // With a null id, GetMaterialisedPath gives "/", so returning to My Files re-adds the
            // pending uploads whose path ends at the root.
            CurrentNodeId = GetMaterialisedPath(nodeId);
            var uploadingFiles =
                this.UploadingChannelNodes.Where(c =>
                        c.MaterialisedPath.GetLastNode() == CurrentNodeId.GetLastNode())
                    .Select(channelNodeModel => this._channelNodeItemViewModelFactory.Create(channelNodeModel)).ToList();

            this.InsertUploadingFiles(uploadingFiles, UploadStatusEnum.Processing);
            IsSpinnerVisible = false;
        }

        /// <summary>
        /// Shows the children of a folder already in the breadcrumb and drops the crumbs after it.
        /// For example, with crumbs [A, B, C] and B selected, the list becomes [A, B].
        /// </summary>
        private void ReturnToFolderInTheMiddleOfPathNodes(string nodeId)
        {

            ChannelNodes.Clear();

            var channelNodeModels = AllChannelNodes.Where(i => i.MaterialisedPath.GetLastNode() == nodeId).ToList();

            channelNodeModels = channelNodeModels.OrderByDescending(i => i.IsFolder)
                .ThenByDescending(i => i.CreatedAt)
                .ToList();

            ChannelNodes = new ObservableCollection<ChannelNodeItemViewModel>(
                channelNodeModels.Select(x => this._channelNodeItemViewModelFactory.Create(x)));

            var selectedPathNode = PathNodes.FirstOrDefault(x => x.NodeId == nodeId);
            if (selectedPathNode != null)
            {
                PathNodes.RemoveAllAfterItem(selectedPathNode);
                IsInsideFolder = true;
                SetLastPathNode();

                IsSpinnerVisible = false;
            }
        }

        /// <summary>
        /// Marks only the final crumb as the last element, then recomputes the visible crumbs and
        /// notifies the views bound to the last two crumbs.
        /// </summary>
        private void SetLastPathNode()
        {
            foreach (var nodeIdTitleModel in PathNodes)
            {
                nodeIdTitleModel.IsLastElement = PathNodes.IndexOf(nodeIdTitleModel) == PathNodes.Count - 1;
            }

            VisiblePathNodes = PathNodes.GetVisiblePathNodes(TabWidth);
            RaisePathNodesChanged();
        }

        private void RaisePathNodesChanged()
        {
            RaisePropertyChanged(() => PenultimatePathNode);
            RaisePropertyChanged(() => LastPathNode);
        }

        /// <summary>
        /// Swaps a row for a new view model built from the server's model and marks it checked. The
        /// new model is also added to the cache so that later folder navigation lists it. Failures
        /// are logged and sent to telemetry but not rethrown.
        /// </summary>
        private async Task LoadPreview(ChannelNodeModel newChannelNodeModel, ChannelNodeItemViewModel channelNodeViewModel)
        {
            try
            {

                // The index has to be taken before the local variable is replaced, since
                // afterwards it no longer refers to the row that is in the list.
                var index = GetIndexOfChannelNode(channelNodeViewModel, newChannelNodeModel.NodeId);

                channelNodeViewModel = _channelNodeItemViewModelFactory.Create(newChannelNodeModel);

                if (index != -1)
                {
                    ChannelNodes.RemoveAt(index);
                    ChannelNodes.Insert(index, channelNodeViewModel);
                }

                channelNodeViewModel.IsChecked = true;

                // Other listeners in this scope are told that the checked set changed, because the
                // new row is checked without user input.
                Messenger.Default.Send(new ChannelNodesCheckedChangedMessage(), ScopeId);

                CollectionViewSource.GetDefaultView(ChannelNodes).Refresh();
                newChannelNodeModel.CreatedAt = DateTime.Now;
                AllChannelNodes.Add(newChannelNodeModel);

                if (channelNodeViewModel.HasPreview())
                {
                    await this.LoadImageForChannelNode(channelNodeViewModel);
                }
            }
            catch (Exception ex)
            {
                _loggerService.Log(ex, LogLevel.Error);
                _telemetryService.Notify(ex);
            }
        }

        /// <summary>
        /// Finds the row to replace: first the same view model instance, then a Processing row with
        /// the given node id, which covers rows recreated after navigation. Returns -1 when neither
        /// is found.
        /// </summary>
        private int GetIndexOfChannelNode(ChannelNodeItemViewModel channelNodeViewModel, string nodeId)
        {
            var index = ChannelNodes.IndexOf(channelNodeViewModel);

            if (index == -1)
            {
                var currentUploadingChannelNode = ChannelNodes.FirstOrDefault(c => c.UploadStatus == UploadStatusEnum.Processing && c.ChannelNode.NodeId == nodeId);
                index = ChannelNodes.IndexOf(currentUploadingChannelNode);
            }

            return index;
        }
        #endregion
    }
}
