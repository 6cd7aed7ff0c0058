/*
 * Declares the lower-level client for the Lannolia API, covering authentication, network state,
 * raw requests and the response types that ILannoliaApiLogicService maps into its models. The
 * IsInitialized, Initialize and Reset members expose a lifecycle, and three events signal logout
 * and loss or return of network connectivity. Paging is expressed either as PagingParam or as
 * explicit offset and limit values, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Uploads;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface ILannoliaApiService
   {
      event EventHandler UserLoggedOut;
      event EventHandler NetworkConnectivityGone;
      event EventHandler NetworkConnectivityRestored;

      bool IsInitialized { get; }
      bool IsLoggedIn { get; }

      string RedirectUri { get; }
      string UserEmail { get; }
      string Organization { get; set; }
      /// <summary>
      /// Has a public setter, so callers can change this flag directly as well as through
      /// CheckNetworkConnectivityAsync.
      /// </summary>
      bool IsNetworkConnectivityAvailable { get; set; }
      string OrganizationId { get; set; }
      string GetAuthorizationLink();
      void Reset();
      void Initialize();
      void SetEnvironment();
      Task<bool> CheckNetworkConnectivityAsync();
      Task LoginAsync(LoginCredentials loginCredentials);
      Task<List<ThemeModel>> GetThemesAsync();
      /// <summary>
      /// The returned HttpWebResponse is IDisposable, so whoever receives it must dispose it.
      /// Unlike the logic-level LoadImage, this takes an entity tag instead of an extension.
      /// </summary>
      Task<HttpWebResponse> LoadImageAsync(string uri, string entityTag = null, string fileTitle = null);
      Task<List<ChannelGetResponse>> GetChannelsAsync(CancellationToken token, PagingParam pagingParams = default);
      Task<List<ChannelNode>> GetChannelNodesOrDefaultAsync(string channelNodeId, PagingParam pagingParam = default);
      Task<SearchResponseResults> SearchChannelNodesAsync(string keywords, FilterRequest filterRequest, PagingParam pagingParams = default);
      /// <summary>
      /// Takes one request object, whereas the logic-level search takes keywords, filter, tags and
      /// file types as separate arguments.
      /// </summary>
      Task<ImprovedSearchResponseBody> ImprovedSearchChannelNodesAsync(ImprovedSearchRequest improvedSearchRequest);
      Task<List<AutocompleteResult>> AutocompleteAsync(string keywords, CancellationToken token, PagingParam pagingParams = default);
      Task<List<TagResponse>> GetMyTagsAsync();
      Task<List<TagResponse>> GetAllTagsAsync();
      Task<List<TagCategoryResponse>> GetTagCategories();
      Task<UserModel> GetUserModelAsync();
      Task<UserPermissionModel> GetUserPermissionsModelAsync();
      /// <summary>
      /// Paged by explicit offset and limit integers instead of PagingParam.
      /// </summary>
      Task<CollectionResponse<UploadAssetModel>> GetAssetsFromMyUploadsAsync(CancellationToken token, string myUploadsCollectionId, int offset, int limit);
      Task<AssetPostResponse> UploadFileAsync(string filePath, string materialisedPath);
      Task<TicketModel> PollingTicketAsync(string ticketId);
      Task<AssetModel> GetAssetAsync(string assetId);
      Task<AssetViewsModelResponse> GetAssetViewsAsync(string assetViewHref);
      Task<AssetV2Response> GetAssetV2Async(string assetId);
      Task<List<CollectionResponseBody<ChannelNode>>> GetChannelNodesForAssetsAsync(IList<AssetModel> assets, CancellationToken token);
      /// <summary>
      /// Returns a string paired with a count as a Tuple for the given collection.
      /// </summary>
      Task<Tuple<string, int>> GetCollectionItemsCountsAsync(string collectionId, CancellationToken token);
      Task<List<CollectionDataObject>> GetMyCollectionsIdAsync(CancellationToken token);
      Task<List<CollectionItemDataObject>> GetCollectionAssetsAsync(string collectionId, CancellationToken token, PagingParam pagingParams = default);
      Task<OrganizationModel> GetOrganizationModelAsync();
      /// <summary>
      /// Creation and UpdateShowcaseAsync both return a CatalogPostResponse for a ShowcaseModel.
      /// </summary>
      Task<CatalogPostResponse> CreateShowcaseAsync(ShowcaseModel showcaseModel);
      Task<CatalogPostResponse> UpdateShowcaseAsync(ShowcaseModel showcaseModel);
      void LogOut();
      Task<ChannelNode> GetChannelNodeAsync(string channelNodeId);
      /// <summary>
      /// Takes the channel id, level and a nullable left value as separate arguments, where the
      /// logic-level GetChannelNodePath takes a whole ChannelNode.
      /// </summary>
      Task<List<ChannelNode>> GetChannelNodePathAsync(string channelId, int level, int? left);
      /// <summary>
      /// Registration is keyed by user id. The follow-up RegisterDeviceEventAsync is keyed by a
      /// device id string, the same kind of value ILannoliaDataRepository reads with GetDeviceId.
      /// </summary>
      Task<RegisterDeviceResponse> RegisterDeviceAsync(string userId, RegisterDeviceModel registerDeviceModel);
      Task<RegisterDeviceEventResponse> RegisterDeviceEventAsync(string deviceId, RegisterDeviceEventModel deviceEventModel);
      /// <summary>
      /// Returns CurrentOutlookVersionModel; the logic-level method of the same name returns
      /// OutlookVersionModel.
      /// </summary>
      Task<CurrentOutlookVersionModel> GetAvailablePluginVersionAsync();
      Task<List<ContactSessionAssetModel>> GetContactSessionAssetModelAsync(CancellationToken token);
      /// <summary>
      /// Named in the plural, but takes one catalog id and returns one CatalogPostResponse.
      /// </summary>
      Task<CatalogPostResponse> GetCatalogsAsync(string catalogId);
      Task GiveConsentForPrivateData();
      Task<ExperienceChannelSourceModel> GetUrlForExperiencesChannel(string channelId);
      Task<ChannelNode> GetChannelNodeByAppLink(string fileAppLink = null, string folderAppLink = null);
      Task<AssetModel> GetChannelByAppLink(string appLink);
      Task<bool> ValidateOrganization(string[] orgSubdomains);
      Task<List<AutocompleteResult>> AutocompleteFromImprovedSearchAsync(string searchedText,CancellationToken token);
      Task<AlogrithmResult> GetSearchAlgorithm();
   }
}
