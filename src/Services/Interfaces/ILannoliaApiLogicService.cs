/*
 * Declares the application-level contract over the Lannolia API: login and environment setup,
 * channel and collection browsing, search and autocomplete, tags, uploads, showcases and version
 * checks. The signatures pair with ILannoliaApiService, which is exposed through ApiService. Where
 * that interface returns wire types such as ChannelGetResponse, TagResponse or
 * SearchResponseResults, this one returns models such as ChannelModel, Tag and SearchResultsModel.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.WpfControls.SuggestionsTextBox;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface ILannoliaApiLogicService
   {
      bool IsLoggedIn { get; }
      bool HasPluginEmailSharingFeature { get; set; }
      string RedirectUri { get; }
      string UserEmail { get; }
      string Organization { get; set; }
      /// <summary>
      /// Gives callers direct access to the lower-level service, including its network-connectivity
      /// and logout events, which this interface does not declare itself.
      /// </summary>
      ILannoliaApiService ApiService { get; }
      string OrganizationId { get; set; }

      void SetEnvironment();
      string GetAuthorizationLink();
      /// <summary>
      /// The parameter is named authCode but is typed LoginCredentials, the same type
      /// ILannoliaApiService.LoginAsync takes.
      /// </summary>
      Task LoginAsync(LoginCredentials authCode);
      Task<List<ThemeModel>> GetThemes();
      Task<string> LoadImage(string uri, string fileTitle = null, string extension = null);
      Task<List<ChannelModel>> GetChannelsAsync(CancellationToken token, PagingParam pagingParams = default);
      Task<List<ChannelNode>> GetChannelNodesAsync(string channelNodeId, PagingParam pagingParam = default);
      Task<SearchResultsModel> SearchChannelNodes(string keywords, Filter filter, PagingParam pagingParams = default);
      /// <summary>
      /// Unlike SearchChannelNodes, this takes the selected tags and the checked file types as
      /// separate lists instead of folding them into the Filter.
      /// </summary>
      Task<SearchResultsModel> ImprovedSearchChannelNodes(string keywords, Filter filter, List<Tag> tags, List<CheckedItem> fileTypes, PagingParam pagingParams = default);
      Task<List<Suggestion>> Autocomplete(string keywords, CancellationToken token, PagingParam pagingParams = default);
      Task<List<Tag>> GetMyTags();
      Task<List<Tag>> GetAllTags();
      Task<List<TagCategory>> GetTagCategories();
      Task<ChannelNode> GetChannelNode(string channelNodeId);
      Task<List<ChannelNode>> GetChannelNodePath(ChannelNode channelNode);


      Task<UserModel> GetUserModel();
      Task<List<ChannelNodeModel>> GetChannelNodesForMyUploads(CancellationToken token, string myUploadsCollectionId);
      /// <summary>
      /// The AssetPostResponse is returned as soon as the upload is accepted; the ticket-based
      /// calls below are there to follow an upload afterwards.
      /// </summary>
      Task<AssetPostResponse> UploadFile(string filePath, string materialisedPath);
      /// <summary>
      /// Takes a ticket id string, the same kind of key that ITicketTimerFactory.Create and
      /// ILannoliaDataRepository.RemoveProcessingFile receive.
      /// </summary>
      Task<TicketModel> PollingTicketAsync(string ticketId);
      Task<AssetModel> GetAsset(string assetId);
      Task<AssetV2Response> GetAssetV2(string assetId);
      /// <summary>
      /// Both links default to null, so a caller can supply either one alone.
      /// </summary>
      Task<ChannelNode> GetChannelNodeByAppLink(string fileAppLink = null, string folderAppLink = null);
      Task<List<ChannelNodeModel>> GetRecentChannelNodes(CancellationToken token);
      Task<List<CollectionItemModel>> GetCollectionAssetsAsync(string collectionId, CancellationToken token, PagingParam pagingParams = default);
      Task<List<CollectionModel>> GetMyCollectionsAsync(CancellationToken token);
      Task<OrganizationModel> GetOrganizationModelAsync();
      Task UpdateShowcaseAsync(ShowcaseModel showcaseModel);
      /// <summary>
      /// Returns a CatalogPostResponse, while UpdateShowcaseAsync here returns a bare Task even
      /// though the lower-level update returns one.
      /// </summary>
      Task<CatalogPostResponse> FinalizeShowcaseAsync(ShowcaseModel showcaseModel);
      void LogOut();
      Task<OutlookVersionModel> GetAvailablePluginVersionAsync();
      Task<CatalogPostResponse> GetCatalogAsync(string catalogId);
      /// <summary>
      /// Subscribers receive the ShowcaseModel involved as the event argument.
      /// </summary>
      event System.EventHandler<ShowcaseModel> AssetInserted;
      Task GiveConsentForPrivateData();
      Task<ExperienceChannelSourceModel> GetUrlForExperiencesChannel(string channelId);
      Task<List<ChannelNodeModel>> CreateChannelNodesFromAssetIds(List<string> assetIds);
      Task<AssetModel> GetChannelByAppLink(string assetLink);
      Task<bool> ValidateOrganization(string[] orgSubdomains);
      Task<List<Suggestion>> GetAutocompleteResultsFromImprovedSearch(string searchedText,
         CancellationToken token);
      Task<AssetViewsModelResponse> GetAssetViews(string assetViewHref);
      Task<AlogrithmResult> GetSearchAlgorithm();
   }
}
