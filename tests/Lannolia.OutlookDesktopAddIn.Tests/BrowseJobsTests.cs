/*
 * Browsing is tested through the logic service, the API service under it, and the tab view models
 * that run under Mono, all taken from the fixture's container and run against the fixture's
 * server. To reach edge cases the tests change the server's data straight through Server.Store: a
 * long folder, an extra upload folder, a held server. Each change is undone in finally, so the
 * tests that share the fixture see the data as before. Where a view model loads in the background,
 * the test polls in 50 ms steps up to a fixed bound instead of waiting without end. Holding
 * Store.SyncRoot holds back the server's answers, which the tests use to make requests overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;
using Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox;
using Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// Browsing jobs of the main pane (J20-J26, J28, J41, J43) through the add-in's services and the tab view models
    /// that run under Mono, against the server replacement the fixture starts.
    /// </summary>
    [Collection("AddIn")]
    public class BrowseJobsTests
    {
        /// <summary>
        /// The single fixture shared by every class in the collection, with its server, host and
        /// data folder.
        /// </summary>
        private readonly AddInFixture _fixture;

        public BrowseJobsTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Resolved on each use, so it follows whatever ServiceLocator.Current is at that moment.
        /// </summary>
        private ILannoliaApiLogicService Logic => _fixture.Resolve<ILannoliaApiLogicService>();

        [Fact]
        public async Task ChannelsFoldersSmartFoldersAlbumsAndBreadcrumbs()
        {
            await _fixture.SignInAsync();

            // PagingParam takes the page index first and the page size second: here the first page
            // of up to 50 channels.
            var channels = await Logic.GetChannelsAsync(CancellationToken.None, new PagingParam(0u, 50u));
            Assert.Contains(channels, c => c.Id == "301" && c.NodeId == "4001" && c.Type == ChannelTypes.Normal);
            Assert.Contains(channels, c => c.Id == "303" && c.Type == ChannelTypes.Template);

            // The cover's focal point comes with a decimal dot, whatever the user's decimal separator.
            var culture = CultureInfo.CurrentCulture;
            // German formatting writes decimals with a comma; ETags are turned off so the channel
            // list is downloaded and parsed again under this culture, instead of answered "not
            // modified" after the earlier call.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            _fixture.Server.UseETags = false;
            try
            {
                var marketing = (await Logic.GetChannelsAsync(CancellationToken.None, new PagingParam(0u, 50u))).Single(c => c.Id == "302");
                Assert.Equal((0.3, 0.6), (marketing.FocusPointX, marketing.FocusPointY));
            }
            finally
            {
                // Both the culture and the ETags are put back even when the assertion fails, since
                // later tests share the thread's culture and the server.
                CultureInfo.CurrentCulture = culture;
                _fixture.Server.UseETags = true;
            }

            // The root node 4001 holds a plain folder and a smart folder, the smart folder has
            // nodes of its own, and each node of album 4102 carries its asset.
            var root = await Logic.GetChannelNodesAsync("4001", new PagingParam(0u, 50u));
            Assert.Contains(root, n => n.Id == "4002" && n.Type == ChannelNodeType.Collection);
            Assert.Contains(root, n => n.Id == "4003" && n.Type == ChannelNodeType.SmartCollection);
            Assert.NotEmpty(await Logic.GetChannelNodesAsync("4003", new PagingParam(0u, 50u)));
            var album = await Logic.GetChannelNodesAsync("4102", new PagingParam(0u, 50u));
            Assert.All(album, n => Assert.NotNull(n.Asset));

            var tab = _fixture.Resolve<ChannelTabViewModel>();
            await tab.Initialize(CancellationToken.None);
            Assert.True(tab.OpenFolderCommand.CanExecute("4001"));
            // Node 4009 sits three levels down, so the breadcrumb path lists every folder from the
            // channel's root to it.
            await tab.OpenFolder(await Logic.GetChannelNode("4009"));
            Assert.Equal(new[] { "Sales", "Brochures", "Regional" }, tab.PathNodes.Select(n => n.Title));

            // A folder of 61 nodes: the second page, shorter than a page, is the last.
            var nodes = _fixture.Server.Store.ChannelNodes;
            // Sixty nodes with ids 4901 to 4960 and positions 2 to 61 are added under 4009 in the
            // server's store, all pointing at asset 1003.
            var added = Enumerable.Range(1, 60).Select(i => new Stubs.LannoliaServer.ChannelNode { Id = (4900 + i).ToString(), ChannelId = "301", ParentId = "4009", Label = "Sheet " + i, Type = "item", AssetId = "1003", Position = 1 + i }).ToList();
            nodes.AddRange(added);
            try
            {
                // Opened again so the tab starts from the first page of the now longer folder.
                await tab.OpenFolder(await Logic.GetChannelNode("4009"));
                // The next page loads in the background, so the count is polled up to 100 times 50
                // ms, five seconds in all.
                tab.LoadNextPageCommand.Execute(null);
                for (var i = 0; i < 100 && tab.ChannelNodes.Count < 61; i++)
                {
                    await Task.Delay(50);
                }

                Assert.Equal(61, tab.ChannelNodes.Count);
                // The short second page must set IsAllPagesLoaded, so no further page is asked
                // for.
                Assert.True(tab.IsAllPagesLoaded);
            }
            finally
            {
                // RemoveAll(added.Contains) removes exactly the nodes added above and leaves the
                // store's own nodes alone.
                nodes.RemoveAll(added.Contains);
            }
        }

        [Fact]
        public async Task ExperienceChannelSourceAndAppLinks()
        {
            await _fixture.SignInAsync();

            var source = await Logic.GetUrlForExperiencesChannel("303");
            // The experience channel's source is served by the same server the add-in talks to.
            Assert.StartsWith(_fixture.Server.Url, source.Url);

            var photo = await Logic.GetAsset("1001");
            // An app link of a file resolves to the node of that asset; folder and profile links
            // resolve to the folder node and the channel.
            var node = await Logic.GetChannelNodeByAppLink(fileAppLink: photo.AppLink);
            Assert.Equal("1001", node.Asset.Id);
            Assert.Equal("4002", (await Logic.GetChannelNodeByAppLink(folderAppLink: "lannolia://folder/4002")).Id);
            Assert.Equal("301", (await Logic.GetChannelByAppLink("lannolia://profile/301")).Id);
            Assert.Equal(new[] { "1001" }, (await Logic.CreateChannelNodesFromAssetIds(new List<string> { "1001" })).Select(n => n.AssetId));
        }

        /// <summary>The experience viewer reads its scripts from the add-in's folder, whatever the working folder (in Outlook, Outlook's).</summary>
        [Fact]
        public async Task ExperienceViewerScriptsAreReadFromTheAddInFolder()
        {
            // Moving the working folder to the temp folder makes any path read relative to it miss
            // the script.
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                // There is no browser here: the script is read, and handing it to the browser is the step that fails.
                await Assert.ThrowsAsync<NullReferenceException>(() => WebBrowserHelper.InjectScript(null, WebBrowserHelper.LannoliaJSPath));
            }
            finally
            {
                // Put back so later tests see the working folder they started with.
                Environment.CurrentDirectory = folder;
            }
        }

        [Fact]
        public async Task RecentTabLoadsAndIsRefreshedOnlyAfterAMinute()
        {
            await _fixture.SignInAsync();

            var recent = _fixture.Resolve<RecentTabViewModel>();
            // With nothing loaded yet a refresh is due; after one load it is not, until the minute
            // in the test's name has passed.
            Assert.True(recent.IsRefreshRequired());
            await recent.Initialize(CancellationToken.None);

            Assert.NotEmpty(recent.ChannelNodes);
            Assert.True(recent.ChannelNodes.Count <= 10);
            Assert.False(recent.IsRefreshRequired());
        }

        [Fact]
        public async Task CollectionsWithPagingAndTheWholeCollection()
        {
            await _fixture.SignInAsync();

            var collections = await Logic.GetMyCollectionsAsync(CancellationToken.None);
            // Collection 702 holds five items, which the paging below splits as 3 and 2.
            Assert.Equal(5, collections.Single(c => c.Id == "702").ItemsCount);
            Assert.Contains(collections, c => c.Id == "703");

            // Page 0 of size 3 gives items 1 to 3 and page 1 gives items 4 and 5, so the two pages
            // must not overlap.
            var first = await Logic.GetCollectionAssetsAsync("702", CancellationToken.None, new PagingParam(0u, 3u));
            var second = await Logic.GetCollectionAssetsAsync("702", CancellationToken.None, new PagingParam(1u, 3u));
            Assert.Equal(3, first.Count);
            Assert.Equal(2, second.Count);
            Assert.Empty(first.Select(i => i.Id).Intersect(second.Select(i => i.Id)));

            var tab = _fixture.Resolve<CollectionsTabViewModel>();
            await tab.Initialize(CancellationToken.None);
            await tab.OpenCollection("702");
            var selection = _fixture.Resolve<ISelectionTrackingService>();
            // The selection service is shared, so anything earlier tests selected is cleared
            // first.
            selection.Reset();
            // The command selects in the background; the loop waits up to five seconds until
            // selecting is over and something is selected.
            tab.SelectEntireCollectionCommand.Execute(null);
            for (var i = 0; i < 100 && (tab.IsSelectingCollection || selection.SelectionCount == 0); i++)
            {
                await Task.Delay(50);
            }

            // The whole collection is selected as one node whose NodeId is the collection's id,
            // not as its five items.
            var selected = Assert.Single(selection.GetSelectedNodes());
            Assert.Equal("702", selected.ChannelNode.NodeId);
            Assert.True(selection.IsSelected(collections.Single(c => c.Id == "702")));
            // Cleared again so later tests start with no selection.
            selection.Reset();
        }

        /// <summary>Each mail window's channels and collections tabs get their lists, though the shared API service's ETags get "not modified" for a later window.</summary>
        [Fact]
        public async Task EachWindowsTabsGetTheirLists()
        {
            await _fixture.SignInAsync();
            for (var window = 0; window < 2; window++)
            {
                // Each pass gets its own scope and tab view models, as a new mail window does,
                // while the API service with its stored ETags stays the same.
                using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope())
                {
                    var channels = scope.Resolve<ChannelTabViewModel>();
                    var collections = scope.Resolve<CollectionsTabViewModel>();
                    await channels.Initialize(CancellationToken.None);
                    await collections.Initialize(CancellationToken.None);

                    Assert.NotEmpty(channels.AllChannels);
                    Assert.NotEmpty(collections.CollectionModels);
                }
            }
        }

        [Fact]
        public async Task UploadWithATicketShowsInMyFilesAndUsedSpace()
        {
            await _fixture.SignInAsync();
            var user = await Logic.GetUserModel();
            // Taken before the upload, so the count afterwards must be exactly one more.
            var before = await Logic.GetChannelNodesForMyUploads(CancellationToken.None, user.MyUploadsCollectionId);

            var file = Path.Combine(_fixture.DataFolder, "price-list.pdf");
            // The data folder may not exist yet when this is the first test to write into it.
            Directory.CreateDirectory(_fixture.DataFolder);
            File.WriteAllText(file, "%PDF-1.4 price list");
            var validation = _fixture.Resolve<IUploadValidationService>().ValidateFiles(new[] { file });
            Assert.True(validation.IsFileValidationOk.Single());

            // The file goes into the "/Offers/" path; the server answers with a ticket, and
            // polling it until it completes gives the new asset.
            var posted = await Logic.UploadFile(file, "/Offers/");
            Assert.Equal(ResourceType.Ticket, posted.ResourceType);
            var ticket = await Logic.PollingTicketAsync(posted.Id);
            Assert.Equal(TicketStatusEnum.Completed, ticket.Status);
            Assert.Equal("price-list.pdf", (await Logic.GetAsset(ticket.Asset.Id)).Name);

            var after = await Logic.GetChannelNodesForMyUploads(CancellationToken.None, user.MyUploadsCollectionId);
            Assert.Equal(before.Count + 1, after.Count);
            Assert.Contains(after, n => n.AssetId == ticket.Asset.Id && n.MaterialisedPath == "/Offers/");
            // The user's used space grows once the upload is counted.
            Assert.True((await Logic.GetUserModel()).UsedSpace > user.UsedSpace);

            // The ticket timers end once each, also when a slow server makes their polls overlap; a ticket the
            // server does not know ends as failed.
            var ended = new List<string>();
            var timers = new List<TicketTimer>();
            // Holding SyncRoot holds back the server's answers while both timers are created and
            // tick. Thread.Sleep is used because an await cannot be placed inside a lock block.
            lock (_fixture.Server.Store.SyncRoot)
            {
                foreach (var ticketId in new[] { posted.Id, "unknown" })
                {
                    timers.Add(_fixture.Resolve<ITicketTimerFactory>().Create(ticketId));
                    timers.Last().ProcessingEnded += (s, e) => { lock (ended) ended.Add($"{e.TicketId} {e.AssetId} failed: {e.Sender.IsFailed}"); };
                }

                // Long enough for two ticks, 5 seconds apart, even when the first comes only after 5 seconds.
                Thread.Sleep(10500);
            }

            // Once the lock is released the held polls get their answers; this waits up to two
            // seconds for both end events.
            for (var i = 0; i < 40 && ended.Count < 2; i++)
            {
                await Task.Delay(50);
            }

            // Half a second more lets any second end event arrive before the timers are disposed,
            // so a timer that ended twice would show in the list.
            await Task.Delay(500);
            timers.ForEach(t => t.Dispose());
            // The unknown ticket has no asset id, so its line holds two spaces; both lists are
            // sorted, since the timers may end in either order.
            Assert.Equal(new[] { $"{posted.Id} {ticket.Asset.Id} failed: False", "unknown  failed: True" }.OrderBy(e => e), ended.OrderBy(e => e));
        }

        /// <summary>A file the server gives no answer for is marked failed, and does not come back as processing when the user goes into a folder and back.</summary>
        [Fact]
        public async Task UploadWithNoAnswerFailsAndDoesNotComeBackAsProcessing()
        {
            await _fixture.SignInAsync();
            var file = Path.Combine(_fixture.DataFolder, "offer.pdf");
            Directory.CreateDirectory(_fixture.DataFolder);
            File.WriteAllText(file, "%PDF-1.4 offer");
            // An extra folder, 7190, is added to the server's uploads so the tab has a folder to
            // go into and back out of.
            var myUploads = _fixture.Server.Store.MyUploads;
            var folder = new Stubs.LannoliaServer.CollectionItem { Id = "7190", Name = "Offers", MaterialisedPath = "/", IsFolder = true, CreatedAt = DateTime.UtcNow };
            myUploads.Items.Add(folder);
            using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope())
            {
                var tab = scope.Resolve<UploadTabViewModel>();
                // What the tab's start does before its used-space line, which needs WPF's dispatcher.
                tab.AllChannelNodes = await Logic.GetChannelNodesForMyUploads(CancellationToken.None, myUploads.Id);
                // The tab shows its root list, and the spinner is turned off as the tab's start
                // would after loading.
                tab.ReturnToMyFiles();
                tab.IsSpinnerVisible = false;
                // With the server stopped, the upload gets no answer at all.
                _fixture.Server.Stop();
                try
                {
                    // Under Mono the used-space update after the uploads stops at WPF's dispatcher.
                    await Record.ExceptionAsync(() => tab.UploadFiles(new[] { file }));
                }
                finally
                {
                    // The folder is taken out and the server started again; the connectivity check
                    // puts the shared API service back into its online state for later tests.
                    myUploads.Items.Remove(folder);
                    _fixture.Server.Start();
                    await Logic.ApiService.CheckNetworkConnectivityAsync();
                }

                Assert.Contains(tab.ChannelNodes, n => n.UploadStatus == UploadStatusEnum.Failed);
                // Going into a folder and back rebuilds the list; the failed upload must not make
                // the tab count as uploading again.
                tab.OpenFolderCommand.Execute("7190");
                tab.ReturnToFolderCommand.Execute(null);
                Assert.False(tab.IsUploading);
            }
        }

        [Fact]
        public void UploadValidationRefusesMissingEmptyAndUnknownFiles()
        {
            // Three files, each refused for its own reason: one empty, one of a program type, and
            // one that does not exist.
            Directory.CreateDirectory(_fixture.DataFolder);
            var empty = Path.Combine(_fixture.DataFolder, "empty.pdf");
            File.WriteAllText(empty, "");
            var program = Path.Combine(_fixture.DataFolder, "tool.exe");
            File.WriteAllText(program, "MZ");

            var result = _fixture.Resolve<IUploadValidationService>().ValidateFiles(new[] { empty, program, Path.Combine(_fixture.DataFolder, "gone.pdf") });

            // One result per file, in the order given, all false, with one error message for the
            // lot.
            Assert.Equal(new[] { false, false, false }, result.IsFileValidationOk);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        }

        [Fact]
        public async Task SearchAutocompleteSuggestTagsAndCategories()
        {
            await _fixture.SignInAsync();

            // Both the plain search and the improved search find nodes for the same text; the
            // improved one also takes the tag list and the checked categories.
            var v2 = await Logic.SearchChannelNodes("price", new Filter());
            Assert.NotEmpty(v2.ChannelNodes);
            var allTags = await Logic.GetAllTags();
            Assert.Equal(new[] { "2024", "pricing", "product", "video" }, allTags.Select(t => t.Name));
            var v3 = await Logic.ImprovedSearchChannelNodes("price", new Filter(), allTags, new List<CheckedItem>());
            Assert.NotEmpty(v3.ChannelNodes);
            var notMine = new Filter { SelectedTags = new List<TagItem> { new TagItem { Id = "504", Name = "video" } } };
            // "video" is not among the user's own tags, yet a filter on it still finds nodes.
            Assert.NotEmpty((await Logic.ImprovedSearchChannelNodes("price", notMine, await Logic.GetMyTags(), new List<CheckedItem>())).ChannelNodes);

            Assert.NotEmpty(await Logic.Autocomplete("pri", CancellationToken.None, new PagingParam(0u, 3u)));
            Assert.NotEmpty(await Logic.GetAutocompleteResultsFromImprovedSearch("pri", CancellationToken.None));

            // A keystroke while the one before still waits for the organisation (the server held) cancels the one before.
            Logic.ApiService.Reset();
            var suggestions = _fixture.Resolve<ISuggestionProvider>();
            Task<List<Suggestion>> earlier, later;
            lock (_fixture.Server.Store.SyncRoot)
            {
                // Both requests start while the server is held, so the earlier one is still
                // waiting when the later one cancels it.
                earlier = suggestions.GetSuggestions("pri");
                later = suggestions.GetSuggestions("pric");
            }

            Assert.Empty(await earlier);
            Assert.NotEmpty(await later);

            // The user's own tags are all the tags except "video".
            Assert.Equal(new[] { "2024", "pricing", "product" }, (await Logic.GetMyTags()).Select(t => t.Name));
            var categories = await _fixture.Resolve<ITagCategoriesWrapper>().BuildTagCategoriesList(await Logic.GetAllTags());
            var topic = categories.Single(c => c.Name == "Topic");
            Assert.Contains(topic.TagCategories, c => c.Name == "Products");
            Assert.Contains(topic.Tags, t => t.Name == "pricing");

            // A tag in a top-level category and in a subcategory of a later one is one item, so its selection is shared.
            var product = new Tag { Id = "502", Name = "product" };
            // "product" sits directly under "Year" and inside the "Products" subcategory of
            // "Topic"; ToCheckedItems must make one item of both.
            var items = new List<TagCategory>
            {
                new TagCategory { Id = "602", Name = "Year", Tags = new List<Tag> { product } },
                new TagCategory { Id = "601", Name = "Topic", TagCategories = new List<TagCategory> { new TagCategory { Id = "603", Name = "Products", Tags = new List<Tag> { product } } } }
            }.ToCheckedItems();
            Assert.Same(items[0].Items.Single(), items[1].Items.Single().Items.Single());

            // A tag chosen inside a category is marked in the tag list the filter starts from.
            var initial = allTags.Select(t => new CheckedItem { Id = t.Id, Name = t.Name, ItemType = ItemType.Tag }).ToList();
            var chosen = new CheckedItem { Id = initial[1].Id, Name = initial[1].Name, ItemType = ItemType.Tag, IsSelected = true };
            var category = new CheckedItem { Name = "Topic", ItemType = ItemType.Category, Items = new List<CheckedItem> { chosen } };
            var marked = _fixture.Resolve<IMultiComboBoxViewModel>().SelectTags(initial, new List<CheckedItem> { category });
            // Only that tag comes back selected in the list SelectTags returns.
            Assert.Equal(new[] { initial[1].Id }, marked.Where(t => t.IsSelected).Select(t => t.Id));
        }

        [Fact]
        public async Task AssetPreviewLinksAndTheImageCache()
        {
            await _fixture.SignInAsync();

            var pdf = await Logic.GetAsset("1003");
            // The views of the PDF asset are read from the link in the asset's AssetView, and they
            // include presentations.
            var views = await Logic.GetAssetViews(pdf.AssetView.Href);
            Assert.NotEmpty(views.AssetViewsModel.Presentations);
            Assert.False(string.IsNullOrEmpty((await Logic.GetAssetV2("1001")).DownloadUrl));

            var photo = await Logic.GetAsset("1001");
            // The image is saved in the file store, which then finds it under the same link; a
            // second load returns the same path.
            var cached = await Logic.LoadImage(photo.PreviewDownloadLink);
            Assert.True(File.Exists(cached));
            Assert.Equal(cached, _fixture.Resolve<IFileStorageService>().GetAsset(photo.PreviewDownloadLink));
            Assert.Equal(cached, await Logic.LoadImage(photo.PreviewDownloadLink));

            // A save that fails (a folder stands where the image goes) keeps no entity tag, so the next load downloads it.
            var small = photo.PreviewDownloadLink + "?size=small";
            // The folder takes the path the image file would be saved at: the link made into a
            // file name, with ".png" added.
            var blocked = Path.Combine(Path.GetDirectoryName(cached), small.GetValidFileNameString() + ".png");
            Directory.CreateDirectory(blocked);
            // The failed save gives an empty string; once the folder is gone, the next load
            // downloads the image again.
            Assert.Equal(string.Empty, await Logic.LoadImage(small));
            Directory.Delete(blocked);
            Assert.True(File.Exists(await Logic.LoadImage(small)));

            // Each redirect answer is released, so images that redirect never use up the connections to the host.
            for (var i = 0; i < 3; i++)
            {
                // The changed file name makes the server answer with a redirect; three rounds in a
                // row, each answer disposed, must all end with 200.
                using (var moved = await Logic.ApiService.LoadImageAsync(photo.PreviewDownloadLink.Replace("thumbnail.png", "moved.png")))
                {
                    // A null answer also fails here, since null is not equal to OK.
                    Assert.Equal(HttpStatusCode.OK, moved?.StatusCode);
                }
            }

            // An Office type without an extension gets its own, and a download that breaks off leaves no file behind.
            var storage = _fixture.Resolve<IFileStorageService>();
            var name = Guid.NewGuid().ToString("N");
            // No extension is given, so the file gets the one that belongs to the spreadsheet
            // content type.
            Assert.EndsWith(".xlsx", await storage.SaveAsset(new MemoryStream(new byte[] { 1 }), name, null, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));
            // The broken download gives an empty string, and no file is left under its name.
            Assert.Equal(string.Empty, await storage.SaveAsset(new BrokenDownload(), name + "-broken", "png"));
            Assert.Null(storage.GetAsset(name + "-broken"));
        }

        /// <summary>A download stream that gives some bytes and then loses its connection.</summary>
        private sealed class BrokenDownload : MemoryStream
        {
            /// <summary>
            /// Three bytes come through before the stream breaks.
            /// </summary>
            public BrokenDownload() : base(new byte[] { 1, 2, 3 })
            {
            }

            /// <summary>
            /// Once the three bytes have been read, each further read throws where a normal stream
            /// would return 0.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) =>
                Position < Length ? base.Read(buffer, offset, count) : throw new IOException("The connection was lost.");
        }

        [Fact]
        public async Task DeviceRegistrationAndUsageEvents()
        {
            await _fixture.SignInAsync();
            var tracking = _fixture.Resolve<IDeviceEventTrackingService>();
            // The device is registered with the id of the signed-in user.
            await tracking.RegisterDeviceId((await _fixture.Resolve<ILannoliaApiLogicService>().GetUserModel()).UserId);

            // The device id kept by the repository must be the one the server stored, linked to
            // user 201.
            var deviceId = _fixture.Resolve<ILannoliaDataRepository>().GetDeviceId();
            Assert.Contains(_fixture.Server.Store.Devices, d => d.Id == deviceId && d.UserId == "201");
            // Registering with no user id gives null, not a device.
            Assert.Null(await Logic.ApiService.RegisterDeviceAsync(null, new RegisterDeviceModel()));

            // The tracking service is shared; it is initialised only when no earlier test has done
            // so.
            if (tracking.DeviceEventTrackModel?.IsInitialized != true)
            {
                tracking.Initialize(null);
            }

            await tracking.TrackDeviceEvent();
            // One usage event reaches the server with the device id, the action "used" and the
            // context "app".
            Assert.Contains(_fixture.Server.Store.DeviceEvents, e => e.DeviceId == deviceId && e.Action == "used" && e.Context == "app");
        }
    }
}
