/*
 * Sits between the add-in UI and ILannoliaApiService. Most methods forward a call to the API
 * service and turn a null response into an empty list or model, mapping API types through
 * ConverterExtension. On top of that it keeps a local image cache checked against ETags, pages
 * through the user's uploads, merges recent session assets with their channel nodes, and fetches
 * collection item counts concurrently. It also creates or updates showcases after checking that
 * they are still drafts, and copies the server's search algorithm into the saved session. The
 * constructor subscribes to the API service's UserLoggedOut event and Dispose unsubscribes, so
 * each instance should be disposed when it is no longer used.
 */
namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Infrastructure;
    using Infrastructure.Extensions;
    using Infrastructure.Models;
    using Infrastructure.Enums;
    using Infrastructure.Models.Search;
    using Infrastructure.Models.Uploads;
    using WpfControls.CustomComboBox;
    using WpfControls.SuggestionsTextBox;
    using Interfaces;
    using Infrastructure.Models.Showcases;
    using Infrastructure.Models.Collections;
    using Infrastructure.Models.Organization;

    public class LannoliaApiLogicService : ILannoliaApiLogicService, IDisposable
    {
        private readonly IFileStorageService _fileStorageService;
        private readonly ISessionRepository _sessionRepository;
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Maps an image URI to the ETag that came back when its file was last saved. It lives only
        /// in memory, so a new instance sends an empty tag for every URI until it has saved that
        /// image once.
        /// </summary>
        private readonly Dictionary<string,string> _entityTagStorage = new Dictionary<string, string>();
        private readonly ILannoliaApiService _lannoliaApiService;
        public LannoliaApiLogicService(
            ILoggerService loggerService,
            ILannoliaApiService lannoliaApiService,
            IFileStorageService fileStorageService, 
            ISessionRepository sessionRepository
        )
        {
            _loggerService = loggerService;
            _lannoliaApiService = lannoliaApiService;
            _fileStorageService = fileStorageService;
            _sessionRepository = sessionRepository;

            // This subscription makes the API service hold a reference to this instance until
            // Dispose removes the handler.
            _lannoliaApiService.UserLoggedOut += UserLoggedOutEventHandler;
        }

        public bool IsLoggedIn => _lannoliaApiService.IsLoggedIn;
        
        public string RedirectUri => _lannoliaApiService.RedirectUri;

        public string UserEmail => _lannoliaApiService.UserEmail;

        public string Organization
        {
            get => _lannoliaApiService.Organization;
            set
            {
                // The new value is logged before it is handed on; the getter reads straight from
                // the API service.
                _loggerService.Log("Set organization - '" + value + "'",LogLevel.Info);
                _lannoliaApiService.Organization = value;
            }
        }

        public string OrganizationId
        {
            get => _lannoliaApiService.OrganizationId;
            set => _lannoliaApiService.OrganizationId = value;
        }

        public bool HasPluginEmailSharingFeature { get; set; }

        public ILannoliaApiService ApiService => _lannoliaApiService;

        public void SetEnvironment()
        {
            _lannoliaApiService.SetEnvironment();
        }

        public string GetAuthorizationLink() 
        {
            _loggerService.Log("Getting authorization link",LogLevel.Info);
            return _lannoliaApiService.GetAuthorizationLink();
        }

        public Task LoginAsync(LoginCredentials credentials)
        {
            _loggerService.Log($"Login with {credentials?.LoginType}", LogLevel.Info);
            return _lannoliaApiService.LoginAsync(credentials);
        }

        public async Task<List<ThemeModel>> GetThemes()
        {
            return await _lannoliaApiService.GetThemesAsync();
        }

        /// <summary>
        /// Returns a local file path for the image at uri, or an empty string when no file could be
        /// produced.
        /// </summary>
        public async Task<string> LoadImage(string uri, string fileTitle = null, string extension = null)
        {
            // A file already in storage is returned at once, without any network request.
            var fileName = _fileStorageService.GetAsset(uri);
            if (fileName.IsNotNullOrEmpty()) return fileName;

            // With no stored ETag an empty tag is sent. After one successful save, for example
            // with ETag "abc", later requests for the same URI send "abc".
            var tag = string.Empty;
            if (_entityTagStorage.ContainsKey(uri))
                tag = _entityTagStorage[uri];

            // The using block disposes the HTTP response on every path, including the early
            // returns inside it.
            using (var httpResult = await _lannoliaApiService.LoadImageAsync(uri, tag, fileTitle))
            {
                if(httpResult == null) return string.Empty;
                var contentTag = httpResult.Headers?.Get("ETag");
                
                // A 304 Not Modified skips the body and falls through to the empty-string return
                // below.
                if (httpResult.StatusCode != HttpStatusCode.NotModified)
                {
                    using (var stream = httpResult.GetResponseStream())
                    {
                        if (stream == null) return string.Empty;
                        fileName = await _fileStorageService.SaveAsset(stream, uri, extension, httpResult.ContentType);
                        // The ETag is stored only when SaveAsset reported a file name, so a failed
                        // save leaves the earlier tag in place.
                        if (fileName.IsNotNullOrEmpty()) _entityTagStorage[uri] = contentTag;
                        return fileName;
                    }
                }
            }

            return string.Empty;
        }

        public async Task<List<ChannelModel>> GetChannelsAsync(CancellationToken token, PagingParam pagingParams = new PagingParam())
        {
            var channelResponse = await _lannoliaApiService.GetChannelsAsync(token, pagingParams);
            // A null response gives null here, not an empty list, unlike most list methods in this
            // class.
            return channelResponse?.Select(ConverterExtension.Convert).ToList();
        }


        public async Task<List<ChannelNode>> GetChannelNodesAsync(string channelNodeId, PagingParam pagingParam = new PagingParam())
        {
            var channelNodes = await _lannoliaApiService.GetChannelNodesOrDefaultAsync(channelNodeId, pagingParam);
            return channelNodes ?? new List<ChannelNode>();
        }

        public async Task<SearchResultsModel> SearchChannelNodes(string keywords, Filter filter, PagingParam pagingParams = new PagingParam())
        {

            // A null filter yields a null filter request, which is passed on unchanged.
            var filterRequest = filter?.Convert();
            var searchResponseBody = await _lannoliaApiService.SearchChannelNodesAsync(keywords, filterRequest, pagingParams);
            return searchResponseBody == null ? new SearchResultsModel() : searchResponseBody.Convert();
        }

        public async Task<SearchResultsModel> ImprovedSearchChannelNodes(string keywords, Filter filter, List<Tag> tags, List<CheckedItem> fileTypes, PagingParam pagingParams = new PagingParam())
        {
            // Enriches each selected tag with the category ids of the tag in the tags list that
            // has the same Id; a tag with no match gets nothing added.
            foreach (var tag in filter?.SelectedTags)
            {
                tag.CategoryIds.AddRange(tags.FirstOrDefault(x => x.Id == tag.Id)?.TagCategoryIds ?? new List<string>());
            }

            // The filter builds the request itself, bundling the keywords and paging values with
            // the filter state.
            var improvedSearchRequest = filter?.Convert(keywords, pagingParams);
            var body = await _lannoliaApiService.ImprovedSearchChannelNodesAsync(improvedSearchRequest);
            // The tags, file types and filter are passed into the conversion so the result can be
            // built against them.
            return body == null ? new SearchResultsModel() : body.Convert(keywords, tags, fileTypes, filter);
        }

        public async Task<List<Suggestion>> Autocomplete(string keywords, CancellationToken token, PagingParam pagingParams = new PagingParam())
        {
            var suggestions = await _lannoliaApiService.AutocompleteAsync(keywords, token, pagingParams);
            return suggestions?.Select(ConverterExtension.Convert).ToList() ?? new List<Suggestion>();
        }

        public async Task<List<Tag>> GetMyTags()
        {
            var tags = await _lannoliaApiService.GetMyTagsAsync();
            // Only entries whose TagType is Tag are kept, and they are sorted by Name.
            return tags == null ? new List<Tag>() : tags.Select(ConverterExtension.Convert).Where(i => i.TagType == TagType.Tag).OrderBy(t => t.Name).ToList();
        }

        public async Task<List<Tag>> GetAllTags()
        {
            var tags = await _lannoliaApiService.GetAllTagsAsync();
            // Unlike GetMyTags, every tag type is kept; the list is only sorted by Name.
            return tags == null ? new List<Tag>() : tags.Select(ConverterExtension.Convert).OrderBy(t => t.Name).ToList();
        }

        public async Task<List<TagCategory>> GetTagCategories()
        {
            var tagCategories = await _lannoliaApiService.GetTagCategories();
            return tagCategories == null ? new List<TagCategory>() : tagCategories.Select(ConverterExtension.Convert).ToList();
        }

        public Task<ChannelNode> GetChannelNode(string channelNodeId)

        {
            return _lannoliaApiService.GetChannelNodeAsync(channelNodeId);
        }

        public Task<AssetViewsModelResponse> GetAssetViews(string assetViewHref)
        {
            return _lannoliaApiService.GetAssetViewsAsync(assetViewHref);
        }

        public async Task<List<ChannelNode>> GetChannelNodePath(ChannelNode channelNode)
        {
            // The request uses the node's channel, the level above the node and its Left value. A
            // node at Level 3 asks with level 2. The result is sorted so the lowest Level comes
            // first.
            var pathLInChannel = await _lannoliaApiService.GetChannelNodePathAsync(channelNode.Channel.Id, channelNode.Level - 1, channelNode.Left);
            return pathLInChannel == null ? new List<ChannelNode>() : pathLInChannel.OrderBy(x => x.Level).ToList();
        }

        public Task<UserModel> GetUserModel()
        {
            return _lannoliaApiService.GetUserModelAsync();
        }

        public async Task<List<ChannelNodeModel>> GetChannelNodesForMyUploads(CancellationToken token, string myUploadsCollectionId)
        {
            // Pages of 1000 items are fetched. The first response's Count decides how many further
            // pages follow.
            int offset = 0;
            int limit = 1000;

            var allAssetsResponse = await _lannoliaApiService.GetAssetsFromMyUploadsAsync(token, myUploadsCollectionId, offset, limit);
            var uploadedAssets = allAssetsResponse?.Items;
            // Integer division: a Count of 2500 gives 2, so pages at offsets 1000 and 2000 follow
            // the first one. A Count of 1000 gives 1 extra request at offset 1000. A null Count
            // gives null, the loop condition is false and only the first page is used.
            var numberOfPages = allAssetsResponse?.Count / limit;
            for (int page = 0; page < numberOfPages; page++)
            {
                offset += limit;
                var allAssetsForPageResponse =
                    await _lannoliaApiService.GetAssetsFromMyUploadsAsync(token, myUploadsCollectionId, offset, limit);
                uploadedAssets.AddRange(allAssetsForPageResponse?.Items);
            }

            // Folders come first, then items sorted newest CreatedAt first.
            var uploadAssetModels = uploadedAssets?.OrderByDescending(i => i.IsFolder).ThenByDescending(i => i.CreatedAt).ToList();
            return uploadAssetModels?.Select(ConverterExtension.Convert).ToList() ?? new List<ChannelNodeModel>();
        }

        public Task<AssetPostResponse> UploadFile(string filePath, string materializedPath)
        {
            return _lannoliaApiService.UploadFileAsync(filePath, materializedPath);
        }

        public Task<TicketModel> PollingTicketAsync(string ticketId)
        {
            return _lannoliaApiService.PollingTicketAsync(ticketId);
        }

        public Task<AssetModel> GetAsset(string assetId)
        {
            return _lannoliaApiService.GetAssetAsync(assetId);
        }

        public Task<AssetV2Response> GetAssetV2(string assetId)
        {
            return _lannoliaApiService.GetAssetV2Async(assetId);
        }
        public Task<ChannelNode> GetChannelNodeByAppLink(string fileAppLink = null, string folderAppLink = null)
        {
            return _lannoliaApiService.GetChannelNodeByAppLink(fileAppLink, folderAppLink);
        }

        public Task<AssetModel> GetChannelByAppLink(string appLink)
        {
            return _lannoliaApiService.GetChannelByAppLink(appLink);
        }

        public async Task<List<ChannelNodeModel>> GetRecentChannelNodes(CancellationToken token)
        {
            try
            {
                var channelNodes = new List<ChannelNodeModel>();
                // Only the first 10 session assets are considered; Distinct runs after Take, so
                // fewer than 10 can remain.
                var assetModels = (await _lannoliaApiService.GetContactSessionAssetModelAsync(token))?
                    .Select(x => x.Asset)
                    .Take(10).ToList()?.Distinct().ToList();

                // Personal assets are converted directly, while non-personal ones need their
                // channel nodes fetched from the API.
                var nonPersonalAssets = assetModels?.Where(x => !x.IsPersonal).ToList();
                var personalAssets = assetModels?.Where(x => x.IsPersonal).ToList();

                if (nonPersonalAssets != null && nonPersonalAssets.Any())
                {
                    // Only the first response that has any items is used; items from any later
                    // responses are ignored.
                    var channelNodeResponse = (await _lannoliaApiService.GetChannelNodesForAssetsAsync(nonPersonalAssets, token))?.FirstOrDefault(channelNodeResponse => channelNodeResponse.Response.Items.Any());
                    
                    channelNodes = channelNodeResponse?.Response.Items.Select(s => s.Convert()).ToList() ?? new List<ChannelNodeModel>();
                }
                
                var personalChannelNodes = personalAssets.Select(ConverterExtension.Convert).ToList();
               
                var visibleChannelNodeModels = new List<ChannelNodeModel>();

                // The loop walks assetModels, so the result keeps the session order. Personal
                // nodes are matched by NodeId, channel nodes by AssetId, and assets with no
                // matching node are left out.
                foreach (var assetModel in assetModels)
                {
                    var node = personalChannelNodes.FirstOrDefault(x => x.NodeId == assetModel.Id) ??
                               channelNodes.FirstOrDefault(x => x.AssetId == assetModel.Id);
                    if (node != null)
                    {
                        visibleChannelNodeModels.Add(node);
                    }
                }

                return visibleChannelNodeModels;
            }
            catch (Exception e)
            {
                // Every exception, cancellation included, is logged and turned into an empty list.
                _loggerService.Log(e, LogLevel.Error);
                return new List<ChannelNodeModel>();
            }
        }


        public async Task<List<CollectionItemModel>> GetCollectionAssetsAsync(string collectionId, CancellationToken token, PagingParam pagingParams = new PagingParam())
        {
            var assets = await _lannoliaApiService.GetCollectionAssetsAsync(collectionId, token, pagingParams);
            // As in GetChannelsAsync, a null response gives null instead of an empty list.
            return assets?.Select(x => x.Convert()).ToList();
        }

        public async Task<List<CollectionModel>> GetMyCollectionsAsync(CancellationToken token)
        {
            var myCollections = await _lannoliaApiService.GetMyCollectionsIdAsync(token);

            if (myCollections == null || myCollections.Count == 0)
            {
                return new List<CollectionModel>();
            }

            // Checked after the first request and before starting the count requests, so a
            // cancelled call does not start any of them.
            token.ThrowIfCancellationRequested();

            var collectionItemsCounts = new List<Task<Tuple<string, int>>>();
            foreach (var collection in myCollections)
            {
                // A collection whose preloaded item list reached
                // Consts.AmountOfCollectionItemsToPreLoad may hold more items, so its real count
                // is requested. Smaller collections use the length of the list they already have.
                if (collection.CollectionItems.Count >= Consts.AmountOfCollectionItemsToPreLoad)
                {
                    collectionItemsCounts.Add(_lannoliaApiService.GetCollectionItemsCountsAsync(collection.Id, token));
                }
            }

            // The count requests run concurrently. If any of them fails, this await throws and no
            // models are returned.
            var tuples = await Task.WhenAll(collectionItemsCounts.ToArray());

            var collectionModels = new List<CollectionModel>();

            foreach (var myCollection in myCollections)
            {
                // Counts are matched to collections by Id. With no fetched count, the preloaded
                // item count is used. For example, a collection that preloaded 3 items and got no
                // fetched count reports 3.
                var numberOfItems = tuples
                    .FirstOrDefault(x => x.Item1 == myCollection.Id)?.Item2 ?? myCollection.CollectionItems.Count;

                collectionModels.Add(myCollection.Convert(numberOfItems));
            }

            return collectionModels;
        }

        public async Task<Infrastructure.Models.Organization.OrganizationModel> GetOrganizationModelAsync()
        {
            var organization = await _lannoliaApiService.GetOrganizationModelAsync();
            // Assigning the property passes the id on to the API service, so later calls see the
            // current organization.
            OrganizationId = organization.Id;
            return organization;
        }

        public async Task UpdateShowcaseAsync(ShowcaseModel showcaseModel)
        {
            // A showcase with no Id is new. It is created only if it has assets, and the server
            // response supplies its Id and share URL.
            if (string.IsNullOrWhiteSpace(showcaseModel.Id))
            {
                if (showcaseModel.ShowcaseAssetModels.Any())
                {
                    _loggerService.Log("Creating a showcase and save in repository", LogLevel.Info);
                    var catalogPostResponse = await _lannoliaApiService.CreateShowcaseAsync(showcaseModel);
                    if (catalogPostResponse != null)
                    {
                        showcaseModel.Id = catalogPostResponse.Id;
                        showcaseModel.ShareUrl = catalogPostResponse.AnonymousShareUrl;
                    }
                    // This log line runs even when the create response was null, in which case Id
                    // and ShareUrl stay unset.
                    _loggerService.Log($"Showcase is created. Id: {showcaseModel.Id}, Share Uri: {showcaseModel.ShareUrl}", LogLevel.Info);
                }
            }
            else
            {
                // An existing showcase must still be a draft. CheckIfShowcaseIsDraft throws
                // otherwise, and the update is then not sent.
                await CheckIfShowcaseIsDraft(showcaseModel.Id);
                await _lannoliaApiService.UpdateShowcaseAsync(showcaseModel);
            }

            // AssetInserted is raised on every path that does not throw, including when nothing
            // was created because the showcase had no assets.
            OnAssetInserted(showcaseModel);
        }

        public async Task<CatalogPostResponse> FinalizeShowcaseAsync(ShowcaseModel showcaseModel)
        {
            await CheckIfShowcaseIsDraft(showcaseModel.Id);

            // The flag is changed on the caller's model before the update is sent, so it stays
            // false even if the update call fails.
            showcaseModel.IsDraft = false;

            return await _lannoliaApiService.UpdateShowcaseAsync(showcaseModel);
        }
        
        public void LogOut()
        {
            _lannoliaApiService.LogOut();
        }

        public async Task<OutlookVersionModel> GetAvailablePluginVersionAsync()
        {
            var releasedPluginVersionModels = await _lannoliaApiService.GetAvailablePluginVersionAsync();

            // Returns the entry in Versions whose Version equals Current. That is null when
            // Versions is null or nothing matches.
            if (releasedPluginVersionModels != null && !string.IsNullOrWhiteSpace(releasedPluginVersionModels.Current))
            {
                return releasedPluginVersionModels.Versions?.FirstOrDefault((x) => x.Version == releasedPluginVersionModels.Current);
            }

            return new OutlookVersionModel { Version = "0.0.0.0" };
        }

        public async Task<CatalogPostResponse> GetCatalogAsync(string catalogId)
        {
            return await _lannoliaApiService.GetCatalogsAsync(catalogId);
        }

        public event EventHandler<ShowcaseModel> AssetInserted;

        public async Task GiveConsentForPrivateData()
        {
            await _lannoliaApiService.GiveConsentForPrivateData();
        }

        public async Task<ExperienceChannelSourceModel> GetUrlForExperiencesChannel(string channelId)
        {
            return await _lannoliaApiService.GetUrlForExperiencesChannel(channelId);
        }

        public async Task<List<ChannelNodeModel>> CreateChannelNodesFromAssetIds(List<string> assetIds)
        {
            var channelNodes = new List<ChannelNodeModel>();

            // Assets are fetched one at a time in the order of assetIds, so the result lines up
            // with the input ids.
            foreach (var assetId in assetIds)
            {
                var channelNode = (await GetAsset(assetId)).Convert();
                channelNodes.Add(channelNode);
            }

            return channelNodes;
        }

        public async Task<bool> ValidateOrganization(string[] orgSubdomains)
        {
            return await _lannoliaApiService.ValidateOrganization(orgSubdomains);
        }

        public async Task<List<Suggestion>> GetAutocompleteResultsFromImprovedSearch(string searchedText, CancellationToken token)
        {
            var suggestions = await _lannoliaApiService.AutocompleteFromImprovedSearchAsync(searchedText, token);
            return suggestions?.Select(ConverterExtension.Convert).ToList() ?? new List<Suggestion>();
        }

        protected void OnAssetInserted(ShowcaseModel showcaseModel)
        {
            // Subscribers receive the showcase model as it stands after a create or update.
            AssetInserted?.Invoke(this, showcaseModel);
        }

        private void UserLoggedOutEventHandler(object sender, EventArgs e)
        {
            // Every task pane of the add-in whose control is a LannoliaTaskPane is sent back to
            // the organization view; other controls are skipped.
            foreach (var customTaskPane in Globals.ThisAddIn.CustomTaskPanes)
            {
                (customTaskPane.Control as LannoliaTaskPane)?.OpenOrganizationView();
            }
        }

        public void Dispose()
        {
            // Detaches the handler that the constructor attached, so the API service no longer
            // references this instance.
            _lannoliaApiService.UserLoggedOut -= UserLoggedOutEventHandler;
        }

        public async Task<AlogrithmResult> GetSearchAlgorithm()
        {
            var alogrithmResult = await _lannoliaApiService.GetSearchAlgorithm();

            // On a non-null result the selected algorithm is written into the static current
            // session and saved through the repository, so it persists.
            if (alogrithmResult != null)
            {
                SessionRepository.CurrentSession.SearchAlgorithm = alogrithmResult.SelectedAlgorithm;
                _sessionRepository.SaveSession(SessionRepository.CurrentSession);
            }

            return alogrithmResult;
        }

        /// <summary>
        /// Guards showcase updates: it loads the catalog and throws a plain Exception when it is no
        /// longer a draft. UpdateShowcaseAsync and FinalizeShowcaseAsync call it before sending
        /// their update.
        /// </summary>
        private async Task CheckIfShowcaseIsDraft(string catalogId)
        {
            var catalog = await _lannoliaApiService.GetCatalogsAsync(catalogId);
            if(!catalog.IsDraft)
            {
                throw new Exception($"Catalog {catalogId} has is draft = false");
            }
        }
    }
}
