/*
 * Tracks one Outlook compose window, either a full inspector or an inline response, and keeps a
 * server-side showcase in step with the share links in that mail's body. The constructor
 * subscribes to the link-check timer, logout and asset-inserted events, then starts Initialize on
 * a thread-pool task. Initialize builds the window's MainViewModel and, for a saved draft,
 * restores the draft's showcase, link baseline and CRM state. Timer ticks run
 * UpdateShowcaseFromMailBody, which reads the Word document's hyperlinks, compares a weighted link
 * count with the previous one, removes, restores or reorders showcase assets and pushes the result
 * to the API. OnItemSend runs a final sync and rewrites the links, while Close saves the draft or
 * drops the showcase owner, tears down the task pane and stops link checking.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    using CommonServiceLocator;
    using GalaSoft.MvvmLight.Command;
    using Newtonsoft.Json;
    using Lannolia.OutlookDesktopAddIn.Infrastructure;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
    using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
    using Lannolia.OutlookDesktopAddIn.Services.Implementations;
    using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
    using Lannolia.OutlookDesktopAddIn.ViewModel;
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Word = Microsoft.Office.Interop.Word;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using System.Threading;
    using Application = Microsoft.Office.Interop.Outlook.Application;
    using FontStyle = System.Drawing.FontStyle;
    using Exception = System.Exception;

    /// <summary>
    /// Class <c>MailItemInspectorWrapper</c> handle the 'Inspector' Outlook objects
    /// which are used to display new mail. The class encapsulates all the functionality
    /// used in the MailItem view.
    /// </summary>
    public class MailItemInspectorWrapper : InspectorWrapper, IDisposable
    {
        private readonly IDraftsRepository _draftsRepository;
        private readonly ITelemetryService _telemetryService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly IMailBodyParserService _mailBodyParserService;
        private readonly IWordDocumentService _wordDocumentService;
        private readonly ILannoliaRibbon _lannoliaRibbon;
        private readonly IMailItemService _mailItemService;
        /// <summary>
        /// Created lazily by CreateTaskPaneIfEmpty and removed and set to null in Close, so null
        /// means this window has no pane yet.
        /// </summary>
        private Microsoft.Office.Tools.CustomTaskPane _taskPane;
        /// <summary>
        /// Each tick triggers UpdateShowcaseFromMailBody. DisableCheckingDeletedLinks sets this to
        /// null, after which the finally block of UpdateShowcaseFromMailBody no longer re-enables
        /// it.
        /// </summary>
        private Timer _checkLinkDeletingTimer;
        /// <summary>
        /// Weighted link count from the last sync: the number of share links plus the sum of their
        /// lockedPagesCount values. When a new count differs from this, assets are removed or
        /// restored.
        /// </summary>
        private int _linkCount;
        /// <summary>
        /// Assets dropped when their links left the body, kept so they can be re-added if a link
        /// with the same LinkId reappears. Entries are unique by LinkId and Page.
        /// </summary>
        private List<ShowcaseAssetModel> _deletedShowcaseAssetModels;
        /// <summary>
        /// Share links seen at the last sync, in body order. Used as the previous state for
        /// RemoveDeletedAssets and for detecting reordering.
        /// </summary>
        private List<string> _oldLinks = new List<string>();
        /// <summary>
        /// Backing field that stays null until CurrentShowcase is read or set. IsShowcaseNotEmpty
        /// reads it directly so that the check does not create a default showcase.
        /// </summary>
        private ShowcaseModel _currentShowcase;
        /// <summary>
        /// Cancelled once by DisableCheckingDeletedLinks and never recreated, so every later sync
        /// stops at its first ThrowIfCancellationRequested.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;
        /// <summary>
        /// Lets callers await the end of initialization. Initialize logs exceptions instead of
        /// letting them fault this task.
        /// </summary>
        public readonly Task InitializeTask;

        public MailItemInspectorWrapper(
            IDraftsRepository draftsRepository,
            ITelemetryService telemetryService,
            IMailItemWrapper mailItemWrapper,
            ILannoliaApiLogicService lannoliaApiLogicService,
            IMailBodyParserService mailBodyParserService,
            IWordDocumentService wordDocumentService,
            IMailItemService mailItemService,
            Outlook.Inspector inspector,
            ILannoliaRibbon lannoliaRibbon,
            Timer checkLinkDeletingTimer,
            bool isInlineResponse,
            Guid id)
            : base(inspector, id)
        {
            _draftsRepository = draftsRepository;
            _telemetryService = telemetryService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _checkLinkDeletingTimer = checkLinkDeletingTimer;
            _wordDocumentService = wordDocumentService;
            _lannoliaRibbon = lannoliaRibbon;
            IsInlineResponse = isInlineResponse;
            _mailBodyParserService = mailBodyParserService;
            _mailItemService = mailItemService;

            _tokenSource = new CancellationTokenSource();
            // Subscribing before Initialize has finished means a tick can arrive before any draft
            // showcase is restored. UpdateShowcaseFromMailBody does nothing until CurrentShowcase
            // has an Id or a completed UpdateCurrentShowcaseTask.
            checkLinkDeletingTimer.OnTick += CheckLinkDeletingTimerOnTick;
            _lannoliaApiLogicService.ApiService.UserLoggedOut += ApiService_UserLoggedOut;
            _lannoliaApiLogicService.AssetInserted += ShowcaseCreatedHandler;
            _deletedShowcaseAssetModels = new List<ShowcaseAssetModel>();
            // Initialize starts before MailItemWrapper is assigned. It does not use
            // MailItemWrapper, but it does need the fields assigned above.
            InitializeTask = Task.Run(Initialize);
            MailItemWrapper = mailItemWrapper;

            // MailItem is resolved through the service on each access and can be null. Recipient
            // tracking for this id is set up only when an item exists.
            if (MailItem != null)
            {
                MailItemWrapper.SubscribeToRecipients(MailItem, id);
            }
        }

        public bool IsInlineResponse { get; set; }

        public ShowcaseModel CurrentShowcase
        {
            // Creates a default showcase on first read, so this getter does not return null.
            // Assigning null makes the next read create a fresh default.
            get => _currentShowcase ?? (_currentShowcase = ShowcaseModel.GetDefault());
            set => _currentShowcase = value;
        }

        /// <summary>
        /// False when no showcase has been created yet or when it has no assets. OnItemSend uses
        /// this to decide whether links are rewritten and the showcase is stored.
        /// </summary>
        public bool IsShowcaseNotEmpty => _currentShowcase != null && _currentShowcase.ShowcaseAssetModels.Any();

        public LannoliaTaskPane LannoliaTaskPaneControl => _taskPane?.Control as LannoliaTaskPane;

        /// <summary>
        /// Not cached: each access calls GetMailItem again, which is why OnItemSend copies the item
        /// to a local variable first.
        /// </summary>
        public Outlook.MailItem MailItem => _mailItemService.GetMailItem(Inspector, IsInlineResponse);

        /// <summary>
        /// Close fills this from the add-in when it has not been set.
        /// </summary>
        public MailItemInspectorWrapper CurrentMailItemInspectorWrapper { get; set; }

        public MainViewModel MainViewModel { get; set; }

        public IMailItemWrapper MailItemWrapper { get; }

        /// <summary>
        /// Stops link checking for good. The first call disables and unsubscribes the timer, drops
        /// the reference and cancels the token, and later calls find the timer null and do nothing.
        /// </summary>
        public void DisableCheckingDeletedLinks()
        {
            if (_checkLinkDeletingTimer != null)
            {
                ViewModelLocator.LoggerService.Log("Disabling link checking", LogLevel.Info);
                _checkLinkDeletingTimer.Enabled = false;
                _checkLinkDeletingTimer.OnTick -= CheckLinkDeletingTimerOnTick;
                _checkLinkDeletingTimer = null;
                _tokenSource.Cancel();
            }
        }

        public void RaiseClose() => InspectorClose();

        /// <summary>
        /// Outlook sends this window's mail (ItemSend). Before this returns, link checking stops, the body's last
        /// links go into the showcase, the links are rewritten to its indexed share URLs and the draft record is
        /// removed. Once the showcase is synced with the body, one with a catalog is left pending, with its recipients, in
        /// LannoliaData.xml, where a ShowcaseFinalizationTimer finalises it. The task then logs the CRM task when
        /// chosen and the usage event.
        /// </summary>
        public async Task OnItemSend()
        {
            // Read once into a local so that every later step works on the same item.
            var mailItem = MailItem;
            // Started before link checking is disabled. The call runs synchronously up to its
            // first await, so the body's current links have already been folded into the showcase
            // before the token is cancelled. The resulting task is awaited further down.
            var bodySync = UpdateShowcaseFromMailBody();
            DisableCheckingDeletedLinks();
            // Read after that synchronous part, so assets removed by the final sync are already
            // reflected here.
            var withLinks = IsShowcaseNotEmpty;
            var sendEvent = withLinks ? Consts.SendMailItemWithLannoliaLinksEvent : Consts.SendMailItemWithoutLannoliaLinksEvent;
            ViewModelLocator.PerformanceCounterService.StartEvent(sendEvent);
            // The draft record is keyed by EntryID and is dropped because the item is being sent.
            _draftsRepository.RemoveDraft(mailItem.EntryID);
            var html = mailItem.HTMLBody;
            // Recipients are stored on the showcase before any rewriting. They are used in the log
            // entry, the CRM task and the stored showcase.
            CurrentShowcase.RecipientModels = ServiceLocator.Current.GetInstance<IMailInteractionService>().GetRecipientModelsFromMail(mailItem);
            if (withLinks)
            {
                mailItem.SetUsingTnefToFalse();
                // html still holds the body from before this rewrite, so the collection flag and
                // link count logged below come from the original links.
                mailItem.HTMLBody = _mailBodyParserService.RemoveShareUrlParamsAndAddIndexes(html, CurrentShowcase);
            }

            var subject = mailItem.Subject;
            // The plain-text body is read after the rewrite and becomes the CRM task description.
            var body = mailItem.Body.FixHyperlinks();
            // A missing MainViewModel, for example when initialization failed, counts as CRM
            // unchecked.
            var isCrmChecked = MainViewModel?.CrmViewModel.IsCrmChecked == true;
            ViewModelLocator.LoggerService.Log("Sending mail: " + JsonConvert.SerializeObject(new SharedByEmailArg
            {
                ContentShared = withLinks, IsCollection = _mailBodyParserService.IsCollectionPresentInBody(html, CurrentShowcase.ShareUrl),
                NumberOfItems = _mailBodyParserService.GetNumberOfLannoliaLinksFromBody(html, CurrentShowcase.ShareUrl),
                NumberOfRecepients = CurrentShowcase.RecipientModels.Count, LoggedToSaleForce = isCrmChecked
            }), LogLevel.Info);
            // The timed event covers only the work before the body sync is awaited.
            ViewModelLocator.PerformanceCounterService.StopAndLogEvent(sendEvent);
            // Awaiting here ensures the sync's server update has finished before the showcase is
            // stored.
            await bodySync;
            // The showcase is stored only when the mail carried links and the showcase has a
            // server Id.
            if (withLinks && !string.IsNullOrEmpty(CurrentShowcase.Id))
            {
                ServiceLocator.Current.GetInstance<ILannoliaDataRepository>().AddShowcaseModel(CurrentShowcase);
            }

            // Failures in the CRM task or in device tracking are logged and reported to telemetry,
            // so OnItemSend's task still completes normally.
            try
            {
                if (isCrmChecked)
                {
                    // Selected persons and selected related objects are merged into one list for
                    // the task.
                    var crmObjects = MainViewModel.CrmViewModel.CrmPersonsViewModel.CrmObjects
                        .Concat(MainViewModel.CrmViewModel.CrmRelatedObjectsViewModel.CrmObjects).Where(i => i.IsSelected).ToList();
                    await ServiceLocator.Current.GetInstance<ICrmServiceWrapper>().CreateCrmTask(subject, body, CurrentShowcase.RecipientModels.ToCrmRecipients(), crmObjects, CurrentShowcase.Id);
                }

                // Device events are tracked only for mails that carried links.
                if (withLinks && MainViewModel?.DeviceEventTrackingService.DeviceEventTrackModel != null)
                {
                    await MainViewModel.DeviceEventTrackingService.TrackDeviceEvent();
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
                await _telemetryService.NotifyAsync(ex);
            }
        }

        public void ShowTaskPane()
        {
            // Does nothing without an inspector. The ribbon button stays disabled while the pane
            // is shown and is re-enabled by HideTaskPane or by the VisibleChanged handler.
            if (Inspector != null)
            {
                CreateTaskPaneIfEmpty();
                _taskPane.Visible = true;
                _lannoliaRibbon.DisableLannoliaButton();
            }
        }

        public void CreateTaskPaneIfEmpty()
        {
            if (_taskPane == null)
            {
                // On first use the width is stored as a fraction of the primary screen's working
                // area, truncated by the cast. For example, with a 1920-pixel area and a fraction
                // of 0.25, it stores 480.
                if (Properties.Settings.Default.LannoliaAddInWidth == 0)
                {
                    Properties.Settings.Default.LannoliaAddInWidth =
                        (int)(Screen.PrimaryScreen.WorkingArea.Width * Consts.PluginMinWidthPercentage);
                    Properties.Settings.Default.Save();
                }

                _taskPane = Globals.ThisAddIn.CustomTaskPanes.Add(new LannoliaTaskPane(),
                    Properties.Resources.PluginTitle,
                    Inspector);
                _taskPane.Width = Properties.Settings.Default.LannoliaAddInWidth;
                // When the user closes the pane, this handler cleans it up and re-enables the
                // ribbon button.
                _taskPane.VisibleChanged += TaskPaneVisibleChanged;
                _taskPane.DockPositionRestrict = Office.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
            }
        }

        public void HideTaskPane()
        {
            if (_taskPane != null)
            {
                _taskPane.Visible = false;
            }

            // The button is re-enabled even when no pane was ever created.
            _lannoliaRibbon.EnableLannoliaButton();
        }

        protected override void Close()
        {
            // Falls back to the add-in's current wrapper when none was set.
            CurrentMailItemInspectorWrapper = CurrentMailItemInspectorWrapper ?? Globals.ThisAddIn?.GetOrCreateCurrentWrapper(false);

            if (CurrentMailItemInspectorWrapper != null)
            {
                // With no MainViewModel this saves false. The block below overwrites the value
                // only when MainViewModel exists.
                Properties.Settings.Default.AllowDownloads = MainViewModel?.AllowDownloads ?? false;
                Properties.Settings.Default.Save();
            }

            if ((IsGlobalThisAddInTaskPaneVisible == true) || _taskPane != null)
            {
                if (MainViewModel != null)
                {
                    Properties.Settings.Default.AllowDownloads = MainViewModel.AllowDownloads;
                    Properties.Settings.Default.Save();
                }
            }

            // A draft keeps its showcase through SaveDraft. Otherwise this window's showcase owner
            // is removed from the view model.
            if (MailItem.IsDraft(true))
            {
                SaveDraft();
            }
            else
            {
                MainViewModel?.RemoveShowcaseOwner(CurrentShowcase.Id);
            }

            if (_taskPane != null)
            {
                // The control is cleaned up before the pane is removed and disposed after, and
                // _taskPane is set to null so a later ShowTaskPane builds a new pane.
                var control = _taskPane.Control as LannoliaTaskPane;
                control?.CleanUp();

                Globals.ThisAddIn?.CustomTaskPanes.Remove(_taskPane);
                control?.Dispose();
                _taskPane = null;
                _lannoliaRibbon.LogPluginOpenEvent();
            }

            // Link checking and the asset-inserted subscription end here, while the logout
            // subscription remains until Dispose.
            DisableCheckingDeletedLinks();
            _lannoliaApiLogicService.AssetInserted -= ShowcaseCreatedHandler;

            MailItemWrapper.Cleanup();
            Globals.ThisAddIn?.HideTaskPane();
        }

        private void SaveDraft()
        {
            try
            {
                // Only an item that already has an EntryID gets a draft record. The CRM selection,
                // tracking model and showcase are stored with it, and CurrentDraft is cleared
                // after saving. Exceptions are only logged.
                var entryId = MailItem.EntryID;

                if (entryId.IsNotNullOrEmpty())
                {
                    _draftsRepository.CurrentDraft.DraftId = entryId;
                    if (MainViewModel != null)
                    {
                        _draftsRepository.CurrentDraft.PersonObjects = MainViewModel.CrmViewModel.CrmPersonsViewModel.CrmObjects.Where(i => i.IsSelected).ToList();
                        _draftsRepository.CurrentDraft.RelatedObjects = MainViewModel.CrmViewModel.CrmRelatedObjectsViewModel.CrmObjects.Where(i => i.IsSelected).ToList();
                        _draftsRepository.CurrentDraft.IsCrmChecked = MainViewModel.CrmViewModel.IsCrmChecked;
                        _draftsRepository.CurrentDraft.CrmAppliedManually = MainViewModel.CrmViewModel.CrmPersonsViewModel.ApplyManually;
                        _draftsRepository.CurrentDraft.DeviceEventTrackModel = MainViewModel.DeviceEventTrackingService?.DeviceEventTrackModel;
                        _draftsRepository.CurrentDraft.Showcase = CurrentShowcase;
                    }

                    _draftsRepository.SaveDraft();
                    _draftsRepository.CurrentDraft = null;
                    ViewModelLocator.LoggerService.Log($"Created draft with id {entryId} and CRM set to {MainViewModel.CrmViewModel.IsCrmChecked}", LogLevel.Info);
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
            }
        }

        private async Task Initialize()
        {
            try
            {
                // The view model scope for Id must exist before InitializeInternalAsync resolves
                // MainViewModel from it.
                ViewModelLocator.CreateMainViewModel(Id);
                await InitializeInternalAsync();
            }
            catch (Exception ex)
            {
                ViewModelLocator.LoggerService.Log("Caught error on initialize", LogLevel.Info);
                ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
            }
        }

        private async Task InitializeInternalAsync()
        {
            try
            {
                ViewModelLocator.LoggerService.Log($"Global setting for CRM is {Properties.Settings.Default.IsCrmChecked}, id: {Id}", LogLevel.Info);
                MainViewModel = ViewModelLocator.Resolve<MainViewModel>(Id);

                MailDraft draft = null;
                // CRM state and the repository's CurrentDraft are cleared before anything is
                // restored.
                MainViewModel.CrmViewModel.Cleanup();
                _draftsRepository.CurrentDraft = null;
                if (MailItem.IsDraft(false))
                {
                    // The stored draft record is found by the item's EntryID.
                    draft = MainViewModel.DraftsRepository.GetDraftById(MailItem.EntryID);
                    if (draft != null)
                    {
                        MainViewModel.AllowDownloads = draft.AllowDownloads;
                    }

                    var document = _mailItemService.GetWordDocument(Inspector, IsInlineResponse);
                    var showcaseDraftId = draft.Showcase?.Id;
                    if (showcaseDraftId != null)
                    {
                        CurrentShowcase.Id = showcaseDraftId;
                    }

                    // Copies the stored showcase into CurrentShowcase and records the body's links
                    // as the baseline.
                    SetCurrentShowcase(draft.Showcase);

                    MainViewModel.AllowDownloads = Properties.Settings.Default.AllowDownloads;

                    if (CurrentShowcase.Id.IsNotNullOrEmpty())
                    {
                        // The API service is initialized on demand before the catalog is fetched.
                        if (!_lannoliaApiLogicService.ApiService.IsInitialized)
                        {
                            _lannoliaApiLogicService.ApiService.Initialize();
                        }

                        CatalogPostResponse serverCatalog = await _lannoliaApiLogicService.GetCatalogAsync(CurrentShowcase.Id);
                        if (serverCatalog != null)
                        {
                            // ShareUrl comes from the server catalog. GetLannoliaLinks matches on
                            // ShareUrl plus "?id=", so link filtering depends on this value.
                            CurrentShowcase.ShareUrl = serverCatalog.AnonymousShareUrl;

                            AddAnnotationsToLannoliaAssetModels(CurrentShowcase.ShowcaseAssetModels, MailItem);
                            var lannoliaLinks = GetLannoliaLinks(_wordDocumentService.GetAllHyperlinks(document));
                            // Sets the weighted-count baseline from the current body, so the first
                            // tick does not treat the draft's existing links as a change.
                            _linkCount = GetNumberOfLinksWithLockedPages(lannoliaLinks);
                        }
                    }

                    MainViewModel.AllowDownloads = Properties.Settings.Default.AllowDownloads;
                    // Pushes the restored showcase to the server.
                    await _lannoliaApiLogicService.UpdateShowcaseAsync(CurrentShowcase);
                }
                else
                {
                    MainViewModel.AllowDownloads = Properties.Settings.Default.AllowDownloads;
                    // CRM starts checked only when the global setting is on and the user is logged
                    // in.
                    MainViewModel.CrmViewModel.IsCrmChecked =
                        Properties.Settings.Default.IsCrmChecked && MainViewModel.CrmViewModel.IsLoggedIn;
                }

                // Tracking is initialized only when no model exists yet. For a new mail the draft
                // passed in is null.
                if (MainViewModel.DeviceEventTrackingService?.DeviceEventTrackModel == null)
                {
                    MainViewModel.DeviceEventTrackingService?.Initialize(draft);
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
            }
            finally
            {
                ViewModelLocator.LoggerService.Log($"Initialized inspector wrapper for id {Id}", LogLevel.Info);
            }
        }

        private void SetCurrentShowcase(ShowcaseModel showcase)
        {
            // Pauses the timer so a tick cannot see a half-copied showcase. The finally block
            // re-enables it even after the early return.
            _checkLinkDeletingTimer.Enabled = false;
            try
            {
                if (showcase != null)
                {
                    // Fields are copied into the existing CurrentShowcase rather than replacing
                    // it. The asset list is assigned as the same list reference.
                    CurrentShowcase.Id = showcase.Id;
                    CurrentShowcase.Subject = showcase.Subject;
                    CurrentShowcase.Title = showcase.Title;
                    CurrentShowcase.ThemeId = showcase.ThemeId;
                    CurrentShowcase.CollectionIds = showcase.CollectionIds;
                    CurrentShowcase.ShowcaseAssetModels = showcase.ShowcaseAssetModels;
                    var document = _mailItemService.GetWordDocument(Inspector, IsInlineResponse);
                    if (document == null)
                    {
                        return;
                    }

                    _oldLinks = GetLannoliaLinks(_wordDocumentService.GetAllHyperlinks(document)).ToList();

                    // Backfills missing LinkIds. For a link with query id=A and linkId=L, the
                    // first asset with AssetId A and no LinkId gets L.
                    foreach (var oldLink in _oldLinks)
                    {
                        var linkIdParamFromQuery = oldLink.GetQueryParam("linkId");
                        var assetIdParamFromQuery = oldLink.GetQueryParam("id");
                        var showcaseAsset = CurrentShowcase.ShowcaseAssetModels.FirstOrDefault(
                            a => a.AssetId == assetIdParamFromQuery);
                        if (showcaseAsset != null && showcaseAsset.LinkId == null)
                        {
                            showcaseAsset.LinkId = linkIdParamFromQuery;
                        }
                    }
                }
            }
            finally
            {
                _checkLinkDeletingTimer.Enabled = true;
            }
        }

        private async void CheckLinkDeletingTimerOnTick(object sender, EventArgs e)
        {
            // UpdateShowcaseFromMailBody catches its own exceptions, so this async void handler
            // does not surface them to the timer.
            await UpdateShowcaseFromMailBody();
        }

        public async Task UpdateShowcaseFromMailBody()
        {
            try
            {
                // After DisableCheckingDeletedLinks this throws at once, and the catch below only
                // logs it.
                _tokenSource.Token.ThrowIfCancellationRequested();
                // The timer stays off during the awaits so that syncs do not overlap. The finally
                // block turns it back on unless the timer has been released.
                _checkLinkDeletingTimer.Enabled = false;
                // Runs only when the showcase has a server Id or its UpdateCurrentShowcaseTask has
                // completed.
                if (!string.IsNullOrWhiteSpace(CurrentShowcase.Id) || (CurrentShowcase.UpdateCurrentShowcaseTask != null && CurrentShowcase.UpdateCurrentShowcaseTask.IsCompleted))
                {
                    var document = _mailItemService.GetWordDocument(Inspector, IsInlineResponse);
                    if (document == null)
                    {
                        return;
                    }
                    var lannoliaLinks = GetLannoliaLinks(_wordDocumentService.GetAllHyperlinks(document));

                    // For example, two links with lockedPagesCount 3 and none give 2 + 3 = 5.
                    var currentLinkCount = GetNumberOfLinksWithLockedPages(lannoliaLinks);

                    SetLinkIdsForDraftAssets(lannoliaLinks);

                    // An equal count only triggers the reordering check in the else branch.
                    if (currentLinkCount != _linkCount)
                    {
                        _tokenSource.Token.ThrowIfCancellationRequested();

                        if (_linkCount > currentLinkCount)
                        {
                            // A lower count means links were deleted. The removed assets are
                            // stashed unless one with the same LinkId and Page is already stashed.
                            var deletedAssets = CurrentShowcase.RemoveDeletedAssets(lannoliaLinks, _oldLinks);

                            foreach (var deletedAsset in deletedAssets)
                            {
                                if (!_deletedShowcaseAssetModels.Any(x => x.LinkId == deletedAsset.LinkId && x.Page == deletedAsset.Page))
                                {
                                    _deletedShowcaseAssetModels.Add(deletedAsset);
                                }
                            }
                        }
                        else
                        {
                            // A higher count means links were added or pasted back.
                            var assetIdsFromActualLinks = _mailBodyParserService.GetListAssetsIdsFromActualLinks(lannoliaLinks, CurrentShowcase.ShareUrl);
                            var collectionIdsFromLinks = GetCollectionIdsFromUrl(lannoliaLinks);
                            var linkIds = GetLinkIdsFromUrl(lannoliaLinks);
                            CurrentShowcase.CollectionIds = collectionIdsFromLinks;
                            // Stashed assets are restored only when there are more weighted links
                            // than assets. A LinkId present in the body but absent from the
                            // showcase re-adds the stashed assets with that LinkId. The stash is
                            // then cleared, including entries that did not match.
                            if (currentLinkCount > CurrentShowcase.ShowcaseAssetModels.Count)
                            {
                                var currentLinksFromCurrentShowcase = CurrentShowcase.ShowcaseAssetModels.Select(x => x.LinkId).ToList();
                                foreach (var linkId in linkIds.Except(currentLinksFromCurrentShowcase).ToList())
                                {
                                    CurrentShowcase.ShowcaseAssetModels.AddRange(_deletedShowcaseAssetModels.FindAll(x => x.LinkId.Equals(linkId)));
                                }

                                _deletedShowcaseAssetModels.Clear();
                            }

                            // Keeps, in showcase order, the assets whose collection or standalone
                            // asset id still appears in the body's links.
                            CurrentShowcase.ShowcaseAssetModels = GetAvailableShowcaseAssets(collectionIdsFromLinks, assetIdsFromActualLinks);

                            AddAnnotationsToLannoliaAssetModels(CurrentShowcase.ShowcaseAssetModels, MailItem);
                        }

                        // The new count becomes the baseline before the server update, so a failed
                        // update is not retried by the next tick.
                        _linkCount = currentLinkCount;
                        _tokenSource.Token.ThrowIfCancellationRequested();

                        if (!_oldLinks.Equals(lannoliaLinks))
                        {
                            CurrentShowcase.UpdateOrderOfAssetsInShowcase(lannoliaLinks);
                        }

                        // A copy, so later changes to the list passed in do not alter the
                        // baseline.
                        _oldLinks = lannoliaLinks.ToList();
                        
                        await _lannoliaApiLogicService.UpdateShowcaseAsync(CurrentShowcase);
                    }
                    else
                    {
                        // Same count but different link order: the showcase is pushed only when
                        // UpdateOrderOfAssetsInShowcase reports that something changed.
                        if (!_oldLinks.ListsAreEqual(lannoliaLinks))
                        {
                            var updateNeeded = CurrentShowcase.UpdateOrderOfAssetsInShowcase(lannoliaLinks);
                            _oldLinks = lannoliaLinks.ToList();
                            if (updateNeeded)
                            {
                                await _lannoliaApiLogicService.UpdateShowcaseAsync(CurrentShowcase);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                ViewModelLocator.LoggerService.Log(ex, LogLevel.Error);
                ViewModelLocator.LoggerService.Log("Link checking canceled while sending email", LogLevel.Info);
            }
            catch (Exception ex)
            {
                await _telemetryService.NotifyAsync(ex);
            }
            finally
            {
                if (_checkLinkDeletingTimer != null)
                {
                    _checkLinkDeletingTimer.Enabled = true;
                }
            }
        }

        private void SetLinkIdsForDraftAssets(List<string> lannoliaLinks)
        {
            // Each asset without a LinkId takes the linkId of the first link whose id parameter
            // starts with its AssetId. If another asset already holds that linkId, a new GUID is
            // assigned instead.
            foreach (var showcaseAssetModel in CurrentShowcase.ShowcaseAssetModels)
            {
                if (showcaseAssetModel.LinkId == null)
                {
                    var linkIdFromBody = lannoliaLinks.FirstOrDefault(s => s.GetQueryParam("id").StartsWith(showcaseAssetModel.AssetId))?.GetQueryParam("linkId");

                    if (linkIdFromBody.IsNotNullOrEmpty())
                    {
                        if (CurrentShowcase.ShowcaseAssetModels.Any(a => a.LinkId == linkIdFromBody))
                        {
                            showcaseAssetModel.LinkId = Guid.NewGuid().ToString();
                        }
                        else
                        {
                            showcaseAssetModel.LinkId = linkIdFromBody;
                        }
                    }
                }
            }
        }

        private int GetNumberOfLinksWithLockedPages(List<string> lannoliaLinks)
        {
            // Starts as the plain link count. Convert.ToInt32 turns a missing parameter into 0. If
            // any value fails to parse, the plain count is returned: links carrying "3" and "x"
            // give 2, not 5.
            int finalresult = lannoliaLinks.Count;
            try
            {
                int sum = lannoliaLinks.Select(l => l.GetQueryParam("lockedPagesCount")).Select(c => Convert.ToInt32(c)).Sum();
                finalresult = finalresult + sum;
            }
            catch (Exception)
            {
                return finalresult;
            }

            return finalresult;
        }

        /// <summary>
        /// A new list holding the matching assets in their current order.
        /// </summary>
        private List<ShowcaseAssetModel> GetAvailableShowcaseAssets(List<string> insertedCollectionIds, List<string> insertedAssetsIds)
        {
            var availableAssets = new List<ShowcaseAssetModel>();
            foreach (var showcaseAssetModel in CurrentShowcase.ShowcaseAssetModels)
            {
                if (IsInsertedCollectionUrl(showcaseAssetModel, insertedCollectionIds) || IsInsertedAssetUrl(showcaseAssetModel, insertedAssetsIds))
                {
                    availableAssets.Add(showcaseAssetModel);
                }
            }

            return availableAssets;
        }

        /// <summary>
        /// An asset with a CollectionId is judged only by this test, and one without is judged only
        /// by IsInsertedAssetUrl.
        /// </summary>
        private bool IsInsertedCollectionUrl(ShowcaseAssetModel showcaseAssetModel, List<string> insertedCollectionIds)
        {
            return !string.IsNullOrEmpty(showcaseAssetModel.CollectionId) && insertedCollectionIds.Contains(showcaseAssetModel.CollectionId);
        }

        private bool IsInsertedAssetUrl(ShowcaseAssetModel showcaseAssetModel, List<string> insertedAssetsIds)
        {
            return string.IsNullOrEmpty(showcaseAssetModel.CollectionId) && insertedAssetsIds.Contains(showcaseAssetModel.AssetId);
        }

        /// <summary>
        /// Strips a prefix as long as ShareUrl plus "?id=" and takes the text up to the next
        /// ampersand. For example, "{ShareUrl}?id=C1&amp;isCollection=true" gives "C1".
        /// </summary>
        private List<string> GetCollectionIdsFromUrl(List<string> hyperLinks)
        {
            var collectionHyperLinks = hyperLinks.Where(x => x.Contains("isCollection=true"));

            var insertedCollectionIds = new List<string>();

            foreach (var collectionHyperLink in collectionHyperLinks)
            {
                var index = (CurrentShowcase.ShareUrl + "?id=").Length;
                var cleanPath = collectionHyperLink.Substring(index);
                var indexOfAmpersand = cleanPath.IndexOf("&", StringComparison.Ordinal);
                var insertedCollectionId = cleanPath.Substring(0, indexOfAmpersand);
                insertedCollectionIds.Add(insertedCollectionId);
            }

            return insertedCollectionIds;
        }

        /// <summary>
        /// Returns one entry per link, in link order and including duplicates.
        /// </summary>
        private List<string> GetLinkIdsFromUrl(List<string> lannoliaLinks)
        {
            var linkIds = new List<string>();
            foreach (var lannoliaLink in lannoliaLinks)
            {
                linkIds.Add(lannoliaLink.GetQueryParam("linkId"));
            }

            return linkIds;
        }

        private List<string> GetLannoliaLinks(List<string> hyperLinks)
        {
            // Null hyperlinks are dropped, and only links containing the share URL followed by
            // "?id=" are kept.
            return hyperLinks.Where(link => link != null && link.Contains(CurrentShowcase.ShareUrl + "?id=")).ToList();
        }

        private void AddAnnotationsToLannoliaAssetModels(List<ShowcaseAssetModel> showcaseAssetModels, Outlook.MailItem mailItem)
        {
            for (var i = 0; i < showcaseAssetModels.Count; i++)
            {
                _ = showcaseAssetModels[i];
            }
        }

        /// <summary>
        /// This method was introduced to solve show showcases on main page when new email is created.
        /// </summary>
        private void ShowcaseCreatedHandler(object sender, ShowcaseModel showcaseModel)
        {
            // Reacts only to events for this window's showcase and ignores a null Id. Incoming
            // assets are added when their AssetId is not already in the showcase.
            if (showcaseModel.Id != null && showcaseModel.Id == CurrentShowcase.Id)
            {
                var existingAssetIds = CurrentShowcase.ShowcaseAssetModels.Select(x => x.AssetId).ToList();

                CurrentShowcase.ShowcaseAssetModels.AddRange(showcaseModel.ShowcaseAssetModels.Where(x => !existingAssetIds.Contains(x.AssetId)));
            }
        }

        private void ApiService_UserLoggedOut(object sender, EventArgs e)
        {
            // Cleans up the MainViewModel of every registered scope, not only this window's. Every
            // wrapper subscribes, so one logout runs this loop once per open wrapper.
            foreach (KeyValuePair<Guid, Autofac.ILifetimeScope> scope in ViewModelLocator.Scopes)
            {
                var viewModel = ViewModelLocator.Resolve<MainViewModel>(scope.Key);
                viewModel.Cleanup();
            }

            MailItemWrapper.Recipients = new List<string>();
        }

        private void TaskPaneVisibleChanged(object sender, EventArgs e)
        {
            // Hiding the pane clears channel and collection selection, cleans up the control and
            // re-enables the ribbon button.
            if (!_taskPane.Visible)
            {
                if (_taskPane.Control is LannoliaTaskPane control)
                {
                    control.ClearSelectionForChannelsAndCollections();
                }

                if (_taskPane.Control is LannoliaTaskPane control1)
                {
                    control1.CleanUp();
                }

                _lannoliaRibbon.EnableLannoliaButton();
                _lannoliaRibbon.LogPluginOpenEvent();
            }
            else
            {
                CreateTaskPaneIfEmpty();
                var mainViewModel = ViewModelLocator.Resolve<MainViewModel>(this.Id);
                // Showing the pane records the first time the plugin was used and leaves an
                // earlier time unchanged.
                if (mainViewModel.DeviceEventTrackingService?.DeviceEventTrackModel != null)
                {
                    if (!mainViewModel.DeviceEventTrackingService.DeviceEventTrackModel.StartUtcTimeUsedPlugin
                        .HasValue)
                    {
                        mainViewModel.DeviceEventTrackingService.DeviceEventTrackModel
                            .StartUtcTimeUsedPlugin = DateTime.UtcNow;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Only removes the logout subscription. The remaining teardown happens in Close.
            _lannoliaApiLogicService.ApiService.UserLoggedOut -= ApiService_UserLoggedOut;
        }
    }
}
