/*
 * Wraps the content API behind one service. It holds the user session, signs in and refreshes
 * tokens, and builds the query strings, headers and bodies for channel, collection, search, tag,
 * asset, showcase and device calls. Most calls go through one of the DoRequestAsync overloads.
 * These refuse to run before Initialize. When the network flag is up they send the request and
 * store the result in the API cache, keyed by the calling method's name or an explicit key. When
 * offline, or after a NetworkException, they read that cache back. The network flag, the channel
 * and per-page ETags, the channel and collection page lists and the search session id are state
 * shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Caching;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Uploads;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    /// <summary>
    /// Each instance keeps session-bound mutable state in the fields below, and calls read and
    /// write it directly. Token refresh is the one place serialized, through
    /// SemaphoreHelper.RefreshTokenSemaphore.
    /// </summary>
    public class LannoliaApiService : BaseApiService, ILannoliaApiService
    {
        /// <summary>
        /// Template names that count as experiences: "smart-", then guide, mapper or selector, then
        /// "-v" and at least one digit, anchored at both ends. For example "smart-mapper-v12"
        /// matches, while "smart-mapper" and "smart-guide-v2-beta" do not.
        /// </summary>
        private const string EXPERIENCE_PATTERN = "^smart-(guide|mapper|selector)-v\\d{1,}$";
        private readonly IApiCacheManager _apiCacheManager;
        private readonly ITelemetryService _telemetryService;
        private readonly ILoggerService _loggerService;
        private readonly IEnvironmentService _environmentService;
        private readonly Regex _experienceRegex;
        /// <summary>
        /// The ETag last returned for each collections page number, sent back as ETagCachedValue on
        /// the next request for the same page. Reset clears it.
        /// </summary>
        private Dictionary<uint, string> _collectionPageETags;
        /// <summary>
        /// The ETag of the last channels response, sent back by the next GetChannelsAsync. Reset
        /// sets it to an empty string.
        /// </summary>
        private string _channelsTag;
        /// <summary>
        /// The last unfiltered channel list, kept so a response with an ETag but no items can still
        /// return a list.
        /// </summary>
        private List<ChannelGetResponse> _channels;
        /// <summary>
        /// The items last seen for each collections page number. GetMyCollectionsIdAsync reuses
        /// them when a page comes back without items but with an ETag. Reset does not clear this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<uint, List<CollectionDataObject>> _collectionPages = new Dictionary<uint, List<CollectionDataObject>>();
        /// <summary>
        /// The client for token endpoints. SetEnvironment rebuilds it so it carries the current
        /// environment's client id and secret.
        /// </summary>
        private AuthRestClient _authorizationRestClient;
        /// <summary>
        /// The search session id sent in the X-Lannolia-Search-Session-Id header. The first search
        /// or suggestion call creates it, and it then lasts for the life of the instance, since
        /// neither Reset nor LogOut replaces it.
        /// </summary>
        private string _lannoliaSessionId;
        /// <summary>
        /// Starts true, so requests are tried until a NetworkException or a failed ping sets it to
        /// false.
        /// </summary>
        private bool _isNetworkConnectivityAvailable = true;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no subscriber.
        /// </summary>
        public event EventHandler UserLoggedOut = (a, b) => { };
        public event EventHandler NetworkConnectivityGone = (a, b) => { };
        public event EventHandler NetworkConnectivityRestored = (a, b) => { };

        /// <summary>
        /// The environment is resolved once here. The AuthRestClient built now has no
        /// RefreshTokenFunc; only SetEnvironment assigns one. The Messenger registration makes any
        /// Session broadcast through Messenger.Default the current session, including the one this
        /// class sends from ProcessLoginResponse.
        /// </summary>
        public LannoliaApiService(ISessionRepository sessionRepository, ITelemetryService telemetryService, ILoggerService loggerService,
            IEnvironmentService environmentService, IApiCacheManager apiCacheManager, IDataRestClient restClient) : base(sessionRepository)
        {
            _loggerService = loggerService;
            _environmentService = environmentService;
            _telemetryService = telemetryService;
            _apiCacheManager = apiCacheManager;

            CurrentEnvironment = environmentService.GetLannoliaEnvironment();

            _authorizationRestClient = new AuthRestClient(CurrentEnvironment?.ClientId, CurrentEnvironment?.ClientSecret, loggerService, telemetryService);
            Messenger.Default.Register<Session>(this, session => { SessionRepository.CurrentSession = session; });
            _restClient = restClient;
            _experienceRegex = new Regex(EXPERIENCE_PATTERN);
            _collectionPageETags = new Dictionary<uint, string>();
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Both tokens are required. A session holding only one of them, or the empty Session that
        /// Initialize installs, counts as logged out.
        /// </summary>
        public bool IsLoggedIn => SessionRepository.CurrentSession?.AccessToken != null && SessionRepository.CurrentSession?.RefreshToken != null;

        public string UserEmail => SessionRepository.CurrentSession?.UserEmail;

        public string Organization
        {
            get { return SessionRepository.CurrentSession?.Organization; }

            // Writes into the current session, so it needs one to exist. After Initialize there
            // always is one, because every branch there assigns a session.
            set { SessionRepository.CurrentSession.Organization = value; }
        }

        public string OrganizationId { get; set; }

        public bool IsNetworkConnectivityAvailable
        {
            get { return _isNetworkConnectivityAvailable; }
            // Raises an event only when the state changes. False to true raises
            // NetworkConnectivityRestored, true to false raises NetworkConnectivityGone, and
            // setting the same value again raises nothing. The new value is stored before the
            // events fire, so handlers read it.
            set
            {
                var wasNetworkConnectivityAvailable = _isNetworkConnectivityAvailable;
                _isNetworkConnectivityAvailable = value;
                if (!wasNetworkConnectivityAvailable && _isNetworkConnectivityAvailable)
                {
                    OnNetworkConnectivityRestored();
                }

                if (wasNetworkConnectivityAvailable && !_isNetworkConnectivityAvailable)
                {
                    OnNetworkConnectivityGone();
                }

                _isNetworkConnectivityAvailable = value;
            }
        }


        /// <summary>
        /// Builds the authorize URL for the browser step. response_type=code asks for an
        /// authorization code, which LoginAsync later exchanges through
        /// LoginWithLannoliaCredentials. The client id and redirect URI are both URL-encoded.
        /// </summary>
        public string GetAuthorizationLink()
        {
            var queryParams = new[]
            {
                "client_id=" + HttpUtility.UrlEncode(this.ClientId),
                "redirect_uri=" + HttpUtility.UrlEncode(this.RedirectUri),
                "response_type=code",
                "flow=oauth"
            };

            var uri = UriVer2.Append("oauth2/authorize").AppendQuery(queryParams);
            return uri.AbsoluteUri;
        }

        /// <summary>
        /// Drops the ETags and everything in the API cache. The next channel and collections calls
        /// therefore send no old tag, and offline reads find nothing. The per-page item lists and
        /// the search session id stay as they are.
        /// </summary>
        public void Reset()
        {
            _collectionPageETags.Clear();
            _channelsTag = string.Empty;
            _apiCacheManager.Clear();
        }

        /// <summary>
        /// Runs once per instance. IsInitialized is set before the session check because the check
        /// refreshes tokens through DoRequestAsync, which throws ServiceIsNotInitializedException
        /// while the flag is false. The stored session is loaded first, since RefreshTokenAsync
        /// reads Organization and RefreshToken from it.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            IsInitialized = true;
            SessionRepository.CurrentSession = SessionRepository.GetSession();
            // A stored session is kept only when it has a refresh token. Offline it is kept
            // without a check; online, a failed refresh replaces it with an empty Session, which
            // forces a new login.
            if (SessionRepository.CurrentSession != null && SessionRepository.CurrentSession.RefreshToken.IsNotNullOrEmpty())
            {
                _loggerService.Log("Current session exists and retrieved from storage", LogLevel.Info);
                if (IsNetworkConnectivityAvailable && !CheckIsAccessAndRefreshTokensValid())
                {
                    SessionRepository.CurrentSession = new Session();
                }
            }
            else
            {
                SessionRepository.CurrentSession = new Session();
            }
        }

        /// <summary>
        /// Re-resolves the environment from the current organization, rebuilds the auth client, and
        /// hands RefreshTokenAsync to both clients as RefreshTokenFunc. RefreshTokenAsync calls
        /// this on every run, so each token request uses the organization's current client id and
        /// secret.
        /// </summary>
        public void SetEnvironment()
        {
            _environmentService.SetLannoliaEnvironment(Organization);
            CurrentEnvironment = _environmentService.GetLannoliaEnvironment();

            _authorizationRestClient = new AuthRestClient(CurrentEnvironment?.ClientId, CurrentEnvironment?.ClientSecret, _loggerService, _telemetryService)
            {
                RefreshTokenFunc = RefreshTokenAsync
            };
            _restClient.RefreshTokenFunc = RefreshTokenAsync;
        }

        /// <summary>
        /// Pings PingUri, records how long the ping took, and stores the answer in
        /// IsNetworkConnectivityAvailable. That assignment may raise the Gone or Restored event.
        /// </summary>
        public async Task<bool> CheckNetworkConnectivityAsync()
        {
            var isInternetAvailable = await _loggerService.RunAndTrackDurationAsync(() => CheckNetworkConnectivityInternalAsync());
            this.IsNetworkConnectivityAvailable = isInternetAvailable;
            return isInternetAvailable;
        }

        /// <summary>
        /// A code login exchanges the authorization code. Any other login type either requests
        /// tokens with an API key or, when the session already has both tokens, only stores the
        /// passed credentials and returns without a request. A token response goes through
        /// ProcessLoginResponse, which throws InvalidOperationException if either token is missing.
        /// </summary>
        public async Task LoginAsync(LoginCredentials loginCredentials)
        {
            LoginResponse loginResponse;
            if (loginCredentials.LoginType == LoginType.LannoliaCredentials)
            {
                loginResponse = await LoginWithLannoliaCredentials(loginCredentials);
            }
            else
            {
                // when both access token and refresh token are defined, then this is SF landing that should work
                if (SessionRepository.CurrentSession.AccessToken == null || SessionRepository.CurrentSession.RefreshToken == null)
                {
                    loginResponse = await LoginWithSalesforceCredentials(loginCredentials);
                }
                else
                {
                    SetSessionSalesforceCredentials(loginCredentials);
                    return;
                }
            }

            ProcessLoginResponse(loginResponse);
        }

        /// <summary>
        /// Refreshes are serialized through a shared semaphore. Concurrent callers wait, and each
        /// then makes its own refresh with the refresh token current at that point. Returns the
        /// updated session on success and null otherwise. A response missing either token, or any
        /// exception other than InvalidOperationException, logs the user out; an
        /// InvalidOperationException is only logged.
        /// </summary>
        public async Task<Session> RefreshTokenAsync()
        {
            try
            {
                await SemaphoreHelper.RefreshTokenSemaphore.WaitAsync();
                // Rebuilds the environment and clients first, so the form below reads the current
                // ClientId and ClientSecret.
                SetEnvironment();
                var requestUri = UriVer3.Append("oauth2/token");
                FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "client_id", CurrentEnvironment.ClientId },
                    { "client_secret", CurrentEnvironment.ClientSecret },
                    { "refresh_token", SessionRepository.CurrentSession.RefreshToken }
                });

                var restClientParams = new RestClientParams() { Content = content, RequestUri = requestUri };

                try
                {
                    // Goes through DoRequestAsync, so when offline this returns whatever was
                    // cached under the RefreshTokenAsync key instead of sending a request.
                    var result = await DoRequestAsync(_authorizationRestClient.PostAsync<LoginResponse>, restClientParams);
                    if (result?.AccessToken == null || result.RefreshToken == null)
                    {
                        _loggerService.Log("Invalid response from server. Cannot relogin", LogLevel.Error);
                        LogOut();
                        return null;
                    }

                    ProcessLoginResponse(result);
                    return SessionRepository.CurrentSession;
                }
                catch (InvalidOperationException)
                {
                    _loggerService.Log("Cannot relogin with refreshToken, proceeding to log out", LogLevel.Error);
                }
                catch (Exception exception)
                {
                    _loggerService.Log(exception, LogLevel.Error);
                    _loggerService.Log("Cannot relogin with refreshToken, proceeding to log out", LogLevel.Error);
                    LogOut();
                }
            }
            finally
            {
                // Released in finally, so a refresh that fails or returns early still lets the
                // next waiting refresh run.
                SemaphoreHelper.RefreshTokenSemaphore.Release();
            }

            return null;
        }

        /// <summary>
        /// Posts personalContentEnabled=true as JSON to users/me.json. The returned body is
        /// discarded.
        /// </summary>
        public async Task GiveConsentForPrivateData()
        {
            var uriBuilder = UriVer3.Append("users/me.json");
            var content = new StringContent(JsonConvert.SerializeObject(new { personalContentEnabled = true }), Encoding.UTF8, "application/json");
            var restClientParams = new RestClientParams
            {
                Content = content,
                RequestUri = uriBuilder
            };
            await DoRequestAsync(_restClient.PostAsync<object>, restClientParams);
        }

        /// <summary>
        /// Cached per channel id, so offline each channel reads back its own last response.
        /// </summary>
        public async Task<ExperienceChannelSourceModel> GetUrlForExperiencesChannel(string channelId)
        {
            var requestUri = UriVer3.Append($"experience/view/{channelId}");
            var restClientParams = new RestClientParams() { RequestUri = requestUri };
            var result = await DoRequestAsync(_restClient.GetAsync<ExperienceChannelSourceModel>, restClientParams, nameof(GetUrlForExperiencesChannel) + "_" + channelId);
            return result?.Response;
        }

        /// <summary>
        /// Requests the theme fields with their channels expanded. The cache key is the method
        /// name, so offline returns the last theme list.
        /// </summary>
        public async Task<List<ThemeModel>> GetThemesAsync()
        {
            var listRequestParams = new List<string>
            {
                "fields=id,title,accentColor,biography,isDefault,isMaster,logoAssetDownloadLink,channels.id",
                "expand=channels"
            };

            var uri = UriVer3.Append("catalogsettings.json").AppendQuery(listRequestParams.ToArray());

            return await DoRequestAsync(_restClient.GetCollectionAsync<ThemeModel>, uri);
        }

        /// <summary>
        /// Calls the client directly, outside DoRequestAsync, so there is no initialization check,
        /// caching or offline fallback.
        /// </summary>
        public async Task<HttpWebResponse> LoadImageAsync(string requestUri, string entityTag = null, string fileTitle = null)
        {
            return await _restClient.GetImageAsync(requestUri, entityTag, fileTitle);
        }

        /// <summary>
        /// Fetches the user's channels, personal and template ones included, sorted by name, and
        /// sends the last ETag. Only channels with no template, or a template matching the
        /// experience pattern, are returned; _channels keeps the unfiltered list.
        /// </summary>
        public async Task<List<ChannelGetResponse>> GetChannelsAsync(CancellationToken token, PagingParam pagingParams = default)
        {
            var requestParams = new List<string>
            {
                "fields=id,href,name,isPersonal,isHidden,resourcetype,logoPosition,type,template,currentTemplateAsset,coverFocalPoint,rootChannelNode.id",
                "expand=rootChannelNode,background,logo,currentTemplateAsset,cover",
                "personalContentIncluded=true",
                "sort=name",
                "includeTemplateChannels=1"
            };

            var uri = UriVer3.Append("users/me/channels")
                                               .AppendQuery(requestParams.ToArray())
                                               .AppendPagingQuery(pagingParams);
            var restClientParams = new RestClientParams
            {
                RequestUri = uri,
                ETagCachedValue = _channelsTag
            };
            var page = await DoRequestAsync(_restClient.GetPageAsync<ChannelGetResponse>, restClientParams, pagingParams, token);
            // A null page, such as an offline cache miss, clears the ETag; the next line then
            // clears the list as well.
            _channelsTag = page?.ETagValue;
            // 304: the list this ETag stands for, which a window that has not loaded it yet needs too.
            _channels = page?.Items ?? (_channelsTag != null ? _channels : null);
            // Filtering builds a new list on each call, so _channels stays complete for later
            // reuse. Example: templates null, "smart-guide-v2" and "webapp" keep the first two
            // channels.
            return _channels?.Where(x => string.IsNullOrEmpty(x.Template) || _experienceRegex.Match(x.Template).Success).ToList();
        }

        /// <summary>
        /// Lists the children of one parent node, cached per parent id.
        /// </summary>
        public async Task<List<ChannelNode>> GetChannelNodesOrDefaultAsync(string channelNodeId, PagingParam pagingParam = default)
        {
            var listRequestParams = new List<string>
            {
                "parentNodeId=" + channelNodeId,
                "fields=id,resourcetype,href,label,type,rootNode,parentNode,asset,icon,appLink,url,humanReadablePath,path,channel,hideLabel",
                "expand=asset,icon"
            };

            var uri = UriVer3.Append("channelnodes.json")
                .AppendQuery(listRequestParams.ToArray())
                .AppendPagingQuery(pagingParam);

            return await DoRequestAsync(_restClient.GetCollectionAsync<ChannelNode>, uri, nameof(GetChannelNodesOrDefaultAsync) + "_" + channelNodeId);
        }

        /// <summary>
        /// Builds a query-string search. q goes first and is escaped. exact and title-only are
        /// always sent. Tag ids and asset types are passed through as given. All search calls share
        /// one session id header.
        /// </summary>
        public async Task<SearchResponseResults> SearchChannelNodesAsync(string keywords, FilterRequest filterRequest, PagingParam pagingParams = default)
        {
            var listRequestParams = new List<string>
            {
                $"exact={filterRequest.ExactPhrase}",
                $"title-only={filterRequest.TitleOnly}"
            };

            if (keywords.IsNotNullOrEmpty())
            {
                listRequestParams.Insert(0, "q=" + Uri.EscapeDataString(keywords));
            }

            if (!string.IsNullOrEmpty(filterRequest.SelectedFilterTags))
            {
                listRequestParams.Add("tag-ids=" + filterRequest.SelectedFilterTags);
            }

            if (!string.IsNullOrEmpty(filterRequest.SelectedFilterTypes))
            {
                listRequestParams.Add("asset-types=" + filterRequest.SelectedFilterTypes);
            }

            var uri = UriVer3.Append("search/query")
                .AppendQuery(listRequestParams.ToArray())
                .AppendPagingQuery(pagingParams);

            if (_lannoliaSessionId == null)
            {
                _lannoliaSessionId = Guid.NewGuid().ToString();
            }

            var restClientParams = new RestClientParams
            {
                RequestUri = uri,
                AdditionalHeaders = new Dictionary<string, string> { { "X-Lannolia-Search-Session-Id", _lannoliaSessionId } }
            };
            var results = await DoRequestAsync(_restClient.GetSearchPageAsync<SearchResult>, restClientParams, pagingParams);
            // When offline, whatever DoRequestAsync restored from cache is discarded and an empty
            // result returned, so stale hits are not shown.
            if (!IsNetworkConnectivityAvailable)
            {
                return new SearchResponseResults();
            }

            return results.Convert();
        }

        /// <summary>
        /// Posts the request, serialized with camelCase property names, to search/v3/query. The
        /// shared search session id and the SearchAlgorithm value go as headers.
        /// </summary>
        public async Task<ImprovedSearchResponseBody> ImprovedSearchChannelNodesAsync(ImprovedSearchRequest improvedSearchRequest)
        {
            var uri = UriApi.Append("search/v3/query");

            var content = new StringContent(JsonConvert.SerializeObject(improvedSearchRequest,
                    new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() }), Encoding.UTF8,
                "application/json");

            if (_lannoliaSessionId == null)
            {
                _lannoliaSessionId = Guid.NewGuid().ToString();
            }

            var restClientParams = new RestClientParams
            {
                Content = content,
                RequestUri = uri,
                AdditionalHeaders = new Dictionary<string, string>
                {
                    { "X-Lannolia-Search-Session-Id", _lannoliaSessionId },
                    { "X-Lannolia-Search-Algorithm", SearchAlgorithm }
                }
            };

            var result = await DoRequestAsync(_restClient.PostAsync<ImprovedSearchResponseBody>, restClientParams);
            if (!IsNetworkConnectivityAvailable)
            {
                return new ImprovedSearchResponseBody();
            }

            return result;
        }

        /// <summary>
        /// Asks search/autocomplete for suggestions, including up to three history entries from the
        /// start. With empty keywords, only the history parameters and paging are sent.
        /// </summary>
        public async Task<List<AutocompleteResult>> AutocompleteAsync(string keywords, CancellationToken token, PagingParam pagingParams = default)
        {
            var listRequestParams = new List<string>();

            if (!string.IsNullOrEmpty(keywords))
            {
                listRequestParams.Add("q=" + Uri.EscapeDataString(keywords));
            }

            var autocompleteExtraParams = new List<string>
            {
                "historyLimit=3",
                "historyOffset=0"
            };

            listRequestParams.AddRange(autocompleteExtraParams);

            var uri = UriVer3.Append("search/autocomplete")
                .AppendQuery(listRequestParams.ToArray())
                .AppendPagingQuery(pagingParams);
            var restClientParams = new RestClientParams
            {
                RequestUri = uri
            };
            var result = await DoRequestAsync(_restClient.GetPageAsync<AutocompleteResult>, restClientParams, pagingParams, token);
            // Offline returns an empty list instead of cached suggestions.
            if (!IsNetworkConnectivityAvailable)
            {
                return new List<AutocompleteResult>();
            }

            // Null when the call produced no page.
            return result?.Items;
        }

        /// <summary>
        /// Fetches the available search algorithms, cached under the method name.
        /// </summary>
        public async Task<AlogrithmResult> GetSearchAlgorithm()
        {
            var requestUri = UriApi.Append("v3/search/algorithms");
            var restClientParams = new RestClientParams { RequestUri = requestUri };
            var result = await DoRequestAsync(_restClient.GetAsync<AlogrithmResult>, restClientParams);
            return result.Response;
        }

        /// <summary>
        /// The tags of the current user. Offline gives an empty list instead of cached tags.
        /// </summary>
        public async Task<List<TagResponse>> GetMyTagsAsync()
        {
            var uri = UriVer3.Append("tags/mine");
            var items = await DoRequestAsync(_restClient.GetMyTagsCollectionAsync<TagResponse>, uri);
            if (!IsNetworkConnectivityAvailable)
            {
                return new List<TagResponse>();
            }

            return items;
        }

        /// <summary>
        /// All tags from the v2 content API. Offline gives an empty list.
        /// </summary>
        public async Task<List<TagResponse>> GetAllTagsAsync()
        {
            var uri = UriApi.Append("content/v2/tags");
            var items = await DoRequestAsync(_restClient.GetAllTagsCollectionAsync<TagResponse>, uri);
            if (!IsNetworkConnectivityAvailable)
            {
                return new List<TagResponse>();
            }

            return items;
        }

        /// <summary>
        /// Tag categories from the v2 content API. Offline gives an empty list.
        /// </summary>
        public async Task<List<TagCategoryResponse>> GetTagCategories()
        {
            var uri = UriApi.Append("content/v2/tag-categories");
            var items = await DoRequestAsync(_restClient.GetTagCategoriesCollectionAsync<TagCategoryResponse>, uri);
            if (!IsNetworkConnectivityAvailable)
            {
                return new List<TagCategoryResponse>();
            }

            return items;
        }

        /// <summary>
        /// Calls the client directly, so it does not depend on Initialize and is never cached. On
        /// success it copies the email and user id into the session, saves the session, and stores
        /// the user's language in the application settings.
        /// </summary>
        public async Task<UserModel> GetUserModelAsync()
        {
            var uri = UriVer3.Append("users/me")
                .AppendQuery("expand=userpermission");
            var result = await _restClient.GetSingleItemAsync<UserModel>(uri);
            if (result != null)
            {
                SessionRepository.CurrentSession.UserEmail = result.Email;
                SessionRepository.CurrentSession.UserId = result.UserId;
                _sessionRepository.SaveSession(SessionRepository.CurrentSession);
                _loggerService.Log($"Lannolia user language is set to {result.Language}", LogLevel.Info);
                Settings.Default.LannoliaLanguage = result.Language;
                Settings.Default.Save();
            }

            return result;
        }

        /// <summary>
        /// Returns the first permission record, or null when the list is empty.
        /// </summary>
        public async Task<UserPermissionModel> GetUserPermissionsModelAsync()
        {
            var uri = UriVer3.Append("userpermissions.json")
                .AppendQuery("fields=id");
            var items = await _restClient.GetCollectionAsync<UserPermissionModel>(uri);
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Pages the uploads collection by explicit offset and limit instead of PagingParam. The
        /// cache key is only the method name, so offline returns the last page loaded, whatever its
        /// offset.
        /// </summary>
        public async Task<CollectionResponse<UploadAssetModel>> GetAssetsFromMyUploadsAsync(CancellationToken token, string myUploadsCollectionId, int offset, int limit)
        {
            var listRequestParams = new List<string>
            {
                "fields=id,version,page,createdAt,updatedAt,type,name,assetPreviewUrl,assetDownloadUrl,annotations,accessibleByCurrentIdentity,materialisedPath,isFolder",
                "sort=position",
                $"limit={limit}",
                $"offset={offset}",
                "expand=asset"
            };

            var requestUri = "/collections/" + myUploadsCollectionId + "/collectionitems.json";
            var uri = UriVer3.Append(requestUri).AppendQuery(listRequestParams.ToArray());

            var restClientParams = new RestClientParams { RequestUri = uri };
            return await DoRequestAsync(_restClient.GetMyUploadsCollectionAsync<UploadAssetModel>, restClientParams, token);
        }

        /// <summary>
        /// Uses the file overload of DoRequestAsync, which keys the cache by filePath. Offline, it
        /// returns the last response stored for that same file.
        /// </summary>
        public async Task<AssetPostResponse> UploadFileAsync(string filePath, string materialisedPath)
        {
            var uriBuilder = UriVer3.Append("divisions/mine/assets.json");
            var result = await DoRequestAsync(_restClient.UploadFileAsync<SingleItemResponse<AssetPostResponse>>, uriBuilder, filePath, materialisedPath);
            return result?.Response;
        }

        /// <summary>
        /// Polls an upload ticket with its asset expanded, cached per ticket id.
        /// </summary>
        public async Task<TicketModel> PollingTicketAsync(string ticketId)
        {
            var uriBuilder = UriVer3.Append("tickets/" + ticketId).AppendQuery("expand=asset");
            return await DoRequestAsync(_restClient.GetSingleItemAsync<TicketModel>, uriBuilder, nameof(PollingTicketAsync) + "_" + ticketId);
        }

        /// <summary>
        /// Cached per asset id.
        /// </summary>
        public async Task<AssetModel> GetAssetAsync(string assetId)
        {
            var uriBuilder = UriVer3.Append("assets/" + assetId);
            return await DoRequestAsync(_restClient.GetSingleItemAsync<AssetModel>, uriBuilder, nameof(GetAssetAsync) + "_" + assetId);
        }

        /// <summary>
        /// Direct client call, with no initialization check, cache or offline fallback.
        /// </summary>
        public async Task<AssetV2Response> GetAssetV2Async(string assetId)
        {
            var uriBuilder = UriApi.Append("content/v2/assets/" + assetId);
            var result = await _restClient.GetAsync<AssetV2Response>(uriBuilder);
            return result.Response;
        }

        /// <summary>
        /// Looks up a node by the app link of its asset or of a folder; a link left null
        /// contributes an empty query entry. Returns the first match, or null when any level of the
        /// response is missing.
        /// </summary>
        public async Task<ChannelNode> GetChannelNodeByAppLink(string fileAppLink = null, string folderAppLink = null)
        {
            var uriBuilder = UriVer3.Append("channelnodes");
            var listRequestParams = new List<string>
            {
                "fields=id,label,type,asset,icon,channel,parentNode,resourceType",
                "expand=asset",
                fileAppLink != null ? $"assetAppLink={HttpUtility.UrlEncode(fileAppLink)}" : "",
                folderAppLink != null ? $"appLink={HttpUtility.UrlEncode(folderAppLink)}" : ""
            };

            uriBuilder = uriBuilder.AppendQuery(listRequestParams.ToArray());
            var result = await _restClient.GetAsync<AssetsResponseBody>(uriBuilder);
            return result?.Response?.Response?.Items?.FirstOrDefault();
        }

        /// <summary>
        /// Looks up channels by app link and returns the first one, or null.
        /// </summary>
        public async Task<AssetModel> GetChannelByAppLink(string appLink)
        {
            var uriBuilder = UriVer3.Append("channels");
            var listRequestParams = new List<string>
            {
                $"appLink={HttpUtility.UrlEncode(appLink)}"
            };

            uriBuilder = uriBuilder.AppendQuery(listRequestParams.ToArray());
            var result = await _restClient.GetAsync<AssetsModelResponseBody>(uriBuilder);
            return result?.Response?.Response?.Items?.FirstOrDefault();
        }

        /// <summary>
        /// Resolves the channel nodes of many assets in one round trip. A single inner GET on
        /// channelnodes.json, filtered by asset app link, is wrapped in a batch model. That model's
        /// JSON is URL-encoded into the requestBody query parameter of a GET to batch.
        /// </summary>
        public async Task<List<CollectionResponseBody<ChannelNode>>> GetChannelNodesForAssetsAsync(IList<AssetModel> assets, CancellationToken token)
        {
            var batchUri = UriVer3.Append("batch");

            var channelNodeUri = UriVer3.Append("channelnodes.json").ToString();
            var listRequestParams = new List<string>
            {
                "fields=id,resourcetype,href,label,type,rootNode,parentNode,asset,icon,appLink,url,humanReadablePath,path,channel",
                "expand=asset,icon"
            };

            var innerRequestBody = new BatchModel();

            // Each app link is quoted for the JSON filter. assets must not be null, since
            // string.Join rejects a null array. Example: app links a and b give
            // assetAppLink={"in": ["a","b"]}.
            var appLinks = assets?.Select(asset => "\"" + asset.AppLink + "\"").ToArray();
            var updatedListRequestParams = new List<string> { $"assetAppLink={{\"in\": [{string.Join(",", appLinks)}]}}" };
            updatedListRequestParams.AddRange(listRequestParams);
            var channelNodesUriWithParams = new Uri(channelNodeUri).AppendQuery(updatedListRequestParams.ToArray());

            innerRequestBody.Requests.Add(new BatchRequest()
            {
                Method = "GET",
                Url = channelNodesUriWithParams.ToString()
            });

            // Null fields of the batch model are left out of the serialized body.
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var innerRequestBodyEncoded = HttpUtility.UrlEncode(JsonConvert.SerializeObject(innerRequestBody, Formatting.None, settings));

            var requestUri = batchUri.AppendQuery($"requestBody={innerRequestBodyEncoded}");

            var restClientParams = new RestClientParams { RequestUri = requestUri };

            var result = await DoRequestAsync(_restClient.GetAsync<List<CollectionResponseBody<ChannelNode>>>, restClientParams, token);

            // Never returns null; a missing response becomes an empty list.
            return result?.Response ?? new List<CollectionResponseBody<ChannelNode>>();
        }

        /// <summary>
        /// Fetches the collection and counts its collectionItems. Returns the collection id paired
        /// with that count, or null when nothing came back. Cached per collection id.
        /// </summary>
        public async Task<Tuple<string, int>> GetCollectionItemsCountsAsync(string collectionId, CancellationToken token)
        {
            var uri = UriVer3.Append("collections").Append(collectionId + ".json");

            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var restClientParams = new RestClientParams { RequestUri = uri, SerializerSettings = settings };
            var result = await DoRequestAsync(_restClient.GetSingleItemAsync<CollectionItemsResponseModel>, restClientParams, token, nameof(GetCollectionItemsCountsAsync) + "_" + collectionId);
            return result == null ? null : new Tuple<string, int>(collectionId, result.CollectionItems.Count);
        }

        /// <summary>
        /// Loads every collection of the user page by page, each with a preview of its items, most
        /// recent activity first. At most 20 pages are requested, and the loop stops after the
        /// first page that returns an empty list. Example: pages 0 and 1 return items and page 2
        /// returns an empty list, so three requests are made and the items of pages 0 and 1 are
        /// returned.
        /// </summary>
        public async Task<List<CollectionDataObject>> GetMyCollectionsIdAsync(CancellationToken token)
        {
            var collections = new List<CollectionDataObject>();
            var pageResult = new PageContent<CollectionDataObject>();

            uint pageNumber = 0;
            var requestParams = new List<string>
            {
                "fields=id,name,version,updatedAt,itemsUpdatedAt,collectionItems",
                string.Format("expand=collectionItems(limit:{0})", Consts.AmountOfCollectionItemsToPreLoad),
                "sort=-itemsUpdatedAt,-updatedAt"
            };

            do
            {
                var requestUri = UriVer3.Append("users/me/collections.json")
                    .AppendQuery(requestParams.ToArray())
                    .AppendPagingQuery(new PagingParam(pageNumber, Consts.DefaultPageSize));

                var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                var restClientParams = new RestClientParams
                {
                    RequestUri = requestUri,
                    ETagCachedValue = _collectionPageETags.ContainsKey(pageNumber) ? _collectionPageETags[pageNumber] : null,
                    SerializerSettings = settings
                };

                // The cache key includes the page number, so offline each page reads back its own
                // last copy. A null result becomes an empty page so the lines below can read its
                // fields.
                pageResult = await DoRequestAsync(_restClient.GetPageAsync<CollectionDataObject>, restClientParams, default, token, nameof(GetMyCollectionsIdAsync) + "_" + pageNumber)
                    ?? new PageContent<CollectionDataObject>();
                // An ETag is recorded for every page number requested, null included, overwriting
                // any earlier one for that page.
                if (_collectionPageETags.ContainsKey(pageNumber))
                {
                    _collectionPageETags[pageNumber] = pageResult?.ETagValue;
                }
                else
                {
                    _collectionPageETags.Add(pageNumber, pageResult?.ETagValue);
                }

                // Items present are used as they are. No items but an ETag reuses the list stored
                // for that page. No items and no ETag gives null, which is stored and skipped but
                // does not end the loop.
                pageResult.Items = pageResult.Items ?? (pageResult.ETagValue != null && _collectionPages.ContainsKey(pageNumber) ? _collectionPages[pageNumber] : null);
                _collectionPages[pageNumber] = pageResult.Items;


                if (pageResult.Items != null)
                {
                    collections.AddRange(pageResult.Items);
                }

                pageNumber++;
                if (pageResult.Items != null && pageResult.Items.Count == 0)
                {
                    break;
                }
            } while (pageNumber < 20);

            return collections;
        }

        /// <summary>
        /// Loads one page of a collection's items in position order. It is cached per collection
        /// and page number, so offline paging reads back pages already seen.
        /// </summary>
        public async Task<List<CollectionItemDataObject>> GetCollectionAssetsAsync(string collectionId, CancellationToken token, PagingParam pagingParams = default)
        {
            var listRequestParams = new List<string>
            {
                "fields=asset,assetPreviewUrl,assetVersion,createdAt,href,id,latestAssetVersion,name,page,resourcetype,type,updatedAt, annotations",
                "expand=asset",
                "sort=position"
            };

            var uri = UriVer3.Append($"collections/{collectionId}/collectionitems.json")
                .AppendQuery(listRequestParams)
                .AppendPagingQuery(pagingParams);

            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var restClientParams = new RestClientParams { RequestUri = uri, SerializerSettings = settings };
            var result = await DoRequestAsync(_restClient.GetPageAsync<CollectionItemDataObject>, restClientParams, pagingParams, token,
                nameof(GetCollectionAssetsAsync) + "_" + collectionId + "_" + pagingParams.PageNumber);
            return result?.Items;
        }

        /// <summary>
        /// Reads the organization from the API cache first and asks the server only on a miss. The
        /// converted model is cached under the OrganizationModel name, which Reset clears. When
        /// nothing comes back, an empty model is returned instead of null.
        /// </summary>
        public async Task<OrganizationModel> GetOrganizationModelAsync()
        {
            var expandParams = new List<string>
            {
                "showPrivacyLink,emailDisclaimer,salesForceIntegrationFeature,salesForceContactOwnerOnly,id,name,privacyPolicyUrl,urlAssetsEnabled,personalContentFeature,3dModelsEnabled,contentTagCategoriesEnabled,pluginEmailSharing,emailSharingEnabled,outlookSearchV3Enabled"
            };

            var uri = UriVer3.Append("organisations/mine.json").AppendQuery("fields=" + string.Join(",", expandParams));
            var cached = _apiCacheManager.RestoreFromCache<OrganizationModel>(nameof(OrganizationModel));
            if (cached != null)
            {
                return cached;
            }

            var organization = await DoRequestAsync(_restClient.GetSingleItemAsync<OrganizationDataObject>, uri);
            if (organization != null)
            {
                var model = organization.Convert();
                _apiCacheManager.UpdateCache(nameof(OrganizationModel), model);
                return model;
            }

            return new OrganizationModel();
        }


        /// <summary>
        /// UserLoggedOut is raised first, while the session still holds its data. Then the ETags
        /// and cache are dropped, two settings are set back to true and saved, and the session is
        /// cleared in memory and in storage.
        /// </summary>
        public void LogOut()
        {
            OnUserLoggedOut();
            Reset();
            Settings.Default.IsCrmChecked = true;
            Settings.Default.AllowDownloads = true;
            Settings.Default.Save();
            SessionRepository.CurrentSession.ClearSession();
            _sessionRepository.ClearSession();
        }

        /// <summary>
        /// Cached per node id.
        /// </summary>
        public async Task<ChannelNode> GetChannelNodeAsync(string channelNodeId)
        {
            var uri = UriVer3.Append("channelnodes").Append(channelNodeId);
            return await DoRequestAsync(_restClient.GetSingleItemAsync<ChannelNode>, uri, nameof(GetChannelNodeAsync) + "_" + channelNodeId);
        }

        /// <summary>
        /// Takes a full href from an earlier response and calls the client directly, with no
        /// initialization check or caching.
        /// </summary>
        public async Task<AssetViewsModelResponse> GetAssetViewsAsync(string assetViewHref)
        {
            var uri = new Uri(assetViewHref);
            var result = await _restClient.GetAsync<AssetViewsModelResponse>(uri);
            return result.Response;
        }

        /// <summary>
        /// Fetches a channel's collection and smart-collection nodes up to a given level and left
        /// position, with no limit, template channels included. Cached per channel id and left
        /// value.
        /// </summary>
        public async Task<List<ChannelNode>> GetChannelNodePathAsync(string channelId, int level, int? left)
        {
            var queryParams = new List<string>
            {
                "fields=id,label,type,left,right,parentNode",
                "limit=unlimited",
                "includeTemplateChannels=1",
                $"level={{\"lte\":{level}}}",
                $"left={{\"lte\":{left}}}",
                "type={\"in\": [\"collection\",\"smartCollection\"]}"
            };

            var uri = UriVer3.Append("channels/" + channelId + "/channelnodes.json")
                .AppendQuery(queryParams.ToArray())
                .ToString();

            // The whole URI is URL-decoded, so the JSON filters go out as literal braces and
            // quotes. Example: level 3 and left 42 give level={"lte":3} and left={"lte":42}.
            uri = HttpUtility.UrlDecode(uri);

            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var restClientParams = new RestClientParams { RequestUri = new Uri(uri), SerializerSettings = settings };
            return await DoRequestAsync(_restClient.GetCollectionAsync<ChannelNode>, restClientParams, nameof(GetChannelNodePathAsync) + "_" + channelId + "_" + left);
        }

        /// <summary>
        /// Creates a device record. The user is linked through a Link header of the form
        /// &lt;userId&gt;;rel="User", not through the JSON body.
        /// </summary>
        public async Task<RegisterDeviceResponse> RegisterDeviceAsync(string userId, RegisterDeviceModel registerDeviceModel)
        {
            var requestUri = UriVer3.Append("devices.json");

            var additionalHeaders = new Dictionary<string, string>()
            {
                { "Link", $"<{userId}>;rel=\"User\"" }
            };

            var content = new StringContent(JsonConvert.SerializeObject(registerDeviceModel), Encoding.UTF8, "application/json");

            var restClientParams = new RestClientParams()
            {
                RequestUri = requestUri,
                Content = content,
                AdditionalHeaders = additionalHeaders
            };

            return await DoRequestAsync(_restClient.PostSingleItemAsync<RegisterDeviceResponse>, restClientParams);
        }

        /// <summary>
        /// Records a device event. The device is linked through a Link header of the form
        /// &lt;deviceId&gt;;rel="Device".
        /// </summary>
        public async Task<RegisterDeviceEventResponse> RegisterDeviceEventAsync(string deviceId, RegisterDeviceEventModel deviceEventModel)
        {
            var requestUri = UriVer3.Append("deviceevents.json");

            var additionalHeaders = new Dictionary<string, string>()
            {
                { "Link", $"<{deviceId}>;rel=\"Device\"" }
            };

            var content = new StringContent(JsonConvert.SerializeObject(deviceEventModel), Encoding.UTF8, "application/json");

            var restClientParams = new RestClientParams()
            {
                RequestUri = requestUri,
                Content = content,
                AdditionalHeaders = additionalHeaders
            };

            return await DoRequestAsync(_restClient.PostSingleItemAsync<RegisterDeviceEventResponse>, restClientParams);
        }

        /// <summary>
        /// Reads the plugin versions document from the environment's link with a plain HTTP client,
        /// outside DoRequestAsync. JSON errors are marked handled, so fields that fail are skipped
        /// instead of failing the whole read. Any other failure is logged and yields null.
        /// </summary>
        public async Task<CurrentOutlookVersionModel> GetAvailablePluginVersionAsync()
        {
            var uri = CurrentEnvironment.PluginVersionsLink;
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Error = (sender, args) =>
                {
                    args.ErrorContext.Handled = true;
                }
            };

            try
            {
                HttpResponseMessage response;
                using (var client = HttpClientBuilder.CreateClient(Consts.DefaultRestClientTimeout, false))
                {
                    response = await client.GetAsync(uri);
                }

                var resultContent = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CurrentOutlookVersionModel>(resultContent, settings);
            }
            catch (Exception ex)
            {
                _loggerService.Log("Could not check for updates. " + ex.Message, LogLevel.Error);
            }

            return null;
        }

        /// <summary>
        /// Returns up to 200 of the user's own contact session assets, newest id first, with
        /// drafts, soft-deleted and archived assets excluded. Direct client call with no caching.
        /// </summary>
        public async Task<List<ContactSessionAssetModel>> GetContactSessionAssetModelAsync(CancellationToken token)
        {
            var listRequestParams = new List<string>
            {
                "fields=asset,page",
                "limit=200",
                "returnMyItems=true",
                "sort=-id",
                "expand=asset",
                "returnDrafts=false",
                "returnSoftDeletedAssets=false",
                "returnArchivedAssets=false"
            };

            var uri = UriVer3.Append("contactsessionassets.json").AppendQuery(listRequestParams.ToArray());
            var restClientParams = new RestClientParams { RequestUri = uri };
            return await _restClient.GetCollectionAsync<ContactSessionAssetModel>(restClientParams, token);
        }

        /// <summary>
        /// Direct client call, with no initialization check or caching.
        /// </summary>
        public async Task<CatalogPostResponse> GetCatalogsAsync(string catalogId)
        {
            var uri = UriVer3.Append("catalogs/" + catalogId + ".json");
            return await _restClient.GetSingleItemAsync<CatalogPostResponse>(uri);
        }

        /// <summary>
        /// Posts the showcase as form fields, with its links in a Link header built from the model.
        /// With useCache false, an offline call or a network error throws instead of returning
        /// cached data.
        /// </summary>
        public async Task<CatalogPostResponse> CreateShowcaseAsync(ShowcaseModel showcaseModel)
        {
            var formContent = new StringContent(showcaseModel.ToDictionary().UrlEncode(), Encoding.UTF8, "application/x-www-form-urlencoded");

            var additionalHeaders = new Dictionary<string, string>
            {
                { "Link", HttpHeaderHelper.GetLinkHeaderForShowcaseRequest(showcaseModel) }
            };

            var uriBuilder = UriVer3.Append("catalogs.json");
            var restClientParams = new RestClientParams
            {
                RequestUri = uriBuilder,
                Content = formContent,
                AdditionalHeaders = additionalHeaders,
                ReThrowExceptionOnErrorCode = true
            };

            return await DoRequestAsync(_restClient.PostSingleItemAsync<CatalogPostResponse>, restClientParams, useCache: false);
        }

        /// <summary>
        /// Works like CreateShowcaseAsync, but as a PUT to the showcase's own id. The type is
        /// recomputed first: more than one asset gives multi, while one asset, none or a null list
        /// gives single. On success the model's ShareUrl is set from the anonymous share URL in the
        /// response.
        /// </summary>
        public async Task<CatalogPostResponse> UpdateShowcaseAsync(ShowcaseModel showcaseModel)
        {
            CatalogPostResponse result = new CatalogPostResponse();
            if (_restClient == null)
            {
                SetEnvironment();
            }

            showcaseModel.Type = showcaseModel.ShowcaseAssetModels?.Count > 1 ? "multi" : "single";

            var formContent = new StringContent(showcaseModel.ToDictionary().UrlEncode(), Encoding.UTF8, "application/x-www-form-urlencoded");

            var additionalHeaders = new Dictionary<string, string>
            {
                { "Link", HttpHeaderHelper.GetLinkHeaderForShowcaseRequest(showcaseModel) }
            };

            var uriBuilder = UriVer3.Append("catalogs/" + showcaseModel.Id + ".json");
            var restClientParams = new RestClientParams
            {
                RequestUri = uriBuilder,
                Content = formContent,
                AdditionalHeaders = additionalHeaders,
                ReThrowExceptionOnErrorCode = true
            };

            result = await DoRequestAsync(_restClient.PutSingleItemAsync<CatalogPostResponse>, restClientParams, useCache: false);

            if (result != null)
            {
                showcaseModel.ShareUrl = result.AnonymousShareUrl;
            }

            return result;
        }

        /// <summary>
        /// Checks an organization subdomain against the login options endpoint. orgSubdomains holds
        /// the subdomain and, optionally, an environment part. Example: {org} and {org, staging}
        /// are checked against the server, while {org, dev} and {org, staging, x} return false at
        /// once.
        /// </summary>
        public async Task<bool> ValidateOrganization(string[] orgSubdomains)
        {
            var organizationSubdomain = orgSubdomains[0];
            var lannoliaEnvironment = orgSubdomains.Length > 1 ? orgSubdomains[1] : null;

            // && binds tighter than ||, so this reads as an environment part other than staging,
            // or more than two parts.
            if (!string.IsNullOrEmpty(lannoliaEnvironment) && !lannoliaEnvironment.Equals("staging") || orgSubdomains.Length > 2)
            {
                return false;
            }

            var serverUrl = Properties.Settings.Default.ServerUrl;
            // A configured server URL wins. Otherwise the production or staging host is chosen by
            // whether an environment part was given.
            var loginOptionsEndpoint = !string.IsNullOrEmpty(serverUrl)
                ? serverUrl.TrimEnd('/') + "/v3/login/options/" + organizationSubdomain
                : string.IsNullOrEmpty(lannoliaEnvironment)
                ? "https://api.contenthub.example/v3/login/options/" + organizationSubdomain
                : "https://api.staging.contenthub.example/v3/login/options/" + organizationSubdomain;

            HttpResponseMessage response;
            using (var client = HttpClientBuilder.CreateClient(Consts.DefaultRestClientTimeout, false))
            {
                response = await client.GetAsync(loginOptionsEndpoint);
            }

            var resultContent = await response.Content.ReadAsStringAsync();

            // Only the not-found error, code 40402 with that exact message, makes the organization
            // invalid. Any other body, including one that fails to parse or has no Error object,
            // counts as valid.
            try
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(resultContent);
                return errorResponse.Error.Code != 40402 ||
                       errorResponse.Error.Message != "Organization not found.";
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// The host used by the connectivity check: the configured server URL, or a default host
        /// when none is set.
        /// </summary>
        public string PingUri => string.IsNullOrEmpty(Properties.Settings.Default.ServerUrl) ? "https://contenthub.example" : Properties.Settings.Default.ServerUrl;

        /// <summary>
        /// Checks the stored tokens by actually refreshing them, blocking the caller until the
        /// refresh finishes. Any exception counts as invalid, and a failed refresh may already have
        /// logged the user out.
        /// </summary>
        private bool CheckIsAccessAndRefreshTokensValid()
        {
            _loggerService.Log("Check if refresh token still valid", LogLevel.Info);
            try
            {
                var refreshedSession = AsyncHelper.RunSync(RefreshTokenAsync);
                _loggerService.Log(refreshedSession != null ? "Refresh token still valid" : "Refresh token is NOT valid. Full relogin required.", LogLevel.Info);
                return refreshedSession != null;
            }
            catch
            {
                _loggerService.Log("Refresh token is NOT valid. Full relogin required.", LogLevel.Info);
                return false;
            }
        }

        /// <summary>
        /// Exchanges an API key for tokens. The passed credentials are stored in the session and
        /// saved before the request, so they remain even if the token request fails.
        /// </summary>
        private async Task<LoginResponse> LoginWithSalesforceCredentials(LoginCredentials loginCredentials)
        {
            var requestUri = UriVer3.Append("oauth2/token");
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "lannolia_api_key" },
                { "api_key", loginCredentials.ApiKey },
                { "redirect_uri", RedirectUri },
                { "client_id", CurrentEnvironment.ClientId },
                { "client_secret", CurrentEnvironment.ClientSecret }
            });

            SetSessionSalesforceCredentials(loginCredentials);
            RestClientParams restClientParams = new RestClientParams() { Content = content, RequestUri = requestUri };
            return await DoRequestAsync(_authorizationRestClient.PostAsync<LoginResponse>, restClientParams);
        }

        /// <summary>
        /// Copies the credentials into the current session and saves it, then sets IsCrmChecked.
        /// That setting is not saved here, so it persists only when a later Settings.Default.Save
        /// runs.
        /// </summary>
        private void SetSessionSalesforceCredentials(LoginCredentials loginCredentials)
        {
            SessionRepository.CurrentSession.SalesforceAccessToken = loginCredentials.AccessToken;
            SessionRepository.CurrentSession.SalesforceRefreshToken = loginCredentials.RefreshToken;
            SessionRepository.CurrentSession.SalesforceServiceUrl = loginCredentials.ServiceUrl;
            SessionRepository.CurrentSession.SalesforceUsername = loginCredentials.SalesforceUsername;
            SessionRepository.CurrentSession.OwnerId = loginCredentials.OwnerId;
            SessionRepository.CurrentSession.InstanceId = loginCredentials.InstanceId;
            _sessionRepository.SaveSession(SessionRepository.CurrentSession);
            Settings.Default.IsCrmChecked = true;
        }

        /// <summary>
        /// Exchanges the authorization code from the authorize redirect for tokens. Under OAuth,
        /// redirect_uri must match the one sent in GetAuthorizationLink.
        /// </summary>
        private async Task<LoginResponse> LoginWithLannoliaCredentials(LoginCredentials loginCredentials)
        {
            var requestUri = UriVer3.Append("oauth2/token");
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", loginCredentials.Code },
                { "client_id", CurrentEnvironment.ClientId },
                { "client_secret", CurrentEnvironment.ClientSecret },
                { "redirect_uri", RedirectUri }
            });
            RestClientParams restClientParams = new RestClientParams() { Content = content, RequestUri = requestUri };
            return await DoRequestAsync(_authorizationRestClient.PostAsync<LoginResponse>, restClientParams);
        }

        /// <summary>
        /// Accepts only a response carrying both tokens. It then updates and saves the session,
        /// resets the data client's session and broadcasts the session through Messenger. Otherwise
        /// it throws InvalidOperationException. The response itself must not be null.
        /// </summary>
        private void ProcessLoginResponse(LoginResponse loginResponse)
        {
            if (loginResponse.AccessToken != null && loginResponse.RefreshToken != null)
            {
                SessionRepository.CurrentSession.AccessToken = loginResponse.AccessToken;
                SessionRepository.CurrentSession.RefreshToken = loginResponse.RefreshToken;
                _sessionRepository.SaveSession(SessionRepository.CurrentSession);
                _restClient.ResetSession(SessionRepository.CurrentSession);
                // Broadcast so other subscribers pick up the new tokens. This instance's own
                // registration reassigns the same session object.
                Messenger.Default.Send(SessionRepository.CurrentSession);
            }
            else
            {
                throw new InvalidOperationException("Access token or Refresh token are not defined or incorrect. Relogin required.");
            }
        }

        /// <summary>
        /// Invokes each subscriber separately, so one that throws is logged and reported without
        /// stopping the others or the logout.
        /// </summary>
        private void OnUserLoggedOut()
        {
            var handler = UserLoggedOut;
            if (handler == null)
            {
                return;
            }

            foreach (Delegate invocation in handler.GetInvocationList())
            {
                try
                {
                    invocation?.DynamicInvoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    _loggerService.Log(ex, LogLevel.Error);
                    _telemetryService.Notify(ex);
                }
            }
        }

        private void OnNetworkConnectivityGone()
        {
            _loggerService.Log("Network connection gone", LogLevel.Info);
            NetworkConnectivityGone?.Invoke(this, EventArgs.Empty);
        }

        private void OnNetworkConnectivityRestored()
        {
            _loggerService.Log("Network connection restored", LogLevel.Info);
            NetworkConnectivityRestored?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The Uri variant; every variant follows the same steps. It throws if Initialize has not
        /// run. Online, it sends the request and stores the result in the API cache under the key.
        /// Offline, it returns the cached value for the key. The key is the caller's method name
        /// unless an explicit key is passed. Here any NetworkException turns the network flag off
        /// before falling back to the cache.
        /// </summary>
        private async Task<TResult> DoRequestAsync<TResult>(Func<Uri, Task<TResult>> requestFuncAsync, Uri requestUri, [CallerMemberName] string invokingMethodName = null)
        {
            if (!IsInitialized)
            {
                throw new ServiceIsNotInitializedException(this.GetType());
            }

            try
            {
                TResult result;
                if (IsNetworkConnectivityAvailable)
                {
                    result = await requestFuncAsync(requestUri);
                    // Stored under the key so a later offline call with the same key can return
                    // it.
                    _apiCacheManager.UpdateCache(invokingMethodName, result);
                }
                else
                {
                    result = _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
                }

                return result;
            }
            catch (NetworkException ex)
            {
                // this means the network is really gone, so save the state to not run it again for every request
                IsNetworkConnectivityAvailable = false;
                _loggerService.Log(ex, LogLevel.Error);
                return _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
            }
        }

        /// <summary>
        /// The file upload variant. It follows the same steps as the Uri variant, but the cache key
        /// is the file path, not a method name.
        /// </summary>
        private async Task<TResult> DoRequestAsync<TResult>(Func<Uri, string, string, Task<TResult>> requestFuncAsync, Uri requestUri,
            string filePath, string materialisedPath)
        {
            if (!IsInitialized)
            {
                throw new ServiceIsNotInitializedException(this.GetType());
            }

            try
            {
                TResult result;
                if (IsNetworkConnectivityAvailable)
                {
                    result = await requestFuncAsync(requestUri, filePath, materialisedPath);
                    _apiCacheManager.UpdateCache(filePath, result);
                }
                else
                {
                    result = _apiCacheManager.RestoreFromCache<TResult>(filePath);
                }

                return result;
            }
            catch (NetworkException ex)
            {
                // this means the network is really gone, so save the state to not run it again for every request
                IsNetworkConnectivityAvailable = false;
                _loggerService.Log(ex, LogLevel.Error);
                return _apiCacheManager.RestoreFromCache<TResult>(filePath);
            }
        }

        /// <summary>
        /// The public RestClientParams variant, with a useCache switch. With useCache false it
        /// throws NetworkException when offline and rethrows network errors, so writes such as
        /// showcase create and update are never answered from cache.
        /// </summary>
        public async Task<TResult> DoRequestAsync<TResult>(Func<RestClientParams, Task<TResult>> requestFuncAsync, RestClientParams restClientParams,
            [CallerMemberName] string invokingMethodName = null,
            bool useCache = true)
        {
            if (!IsInitialized)
            {
                throw new ServiceIsNotInitializedException(this.GetType());
            }

            try
            {
                TResult result;
                if (IsNetworkConnectivityAvailable)
                {
                    result = await requestFuncAsync(restClientParams);
                    _apiCacheManager.UpdateCache(invokingMethodName, result);
                }
                else
                {
                    if (!useCache)
                    {
                        // Offline with useCache false fails at once instead of reading the cache.
                        throw new NetworkException("Internet is not available");
                    }

                    result = _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
                }

                return result;
            }
            catch (NetworkException ex)
            {
                // A NetworkException wrapping a TaskCanceledException, the form an HttpClient
                // timeout or cancellation takes, leaves the flag on unless its message is the
                // connection error text. Any other NetworkException turns the flag off.
                if (ex.InnerException == null || !(ex.InnerException is TaskCanceledException) || ex.InnerException.Message == Resources.ConnectionErrorMessage)
                {
                    // this means the network is really gone, so save the state to not run it again for every request
                    IsNetworkConnectivityAvailable = false;
                }

                _loggerService.Log(ex, LogLevel.Error);

                if (!useCache)
                {
                    // Rethrown after the flag update and log, so the caller sees the network
                    // failure.
                    throw;
                }

                return _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
            }
        }

        /// <summary>
        /// The cancellable variant. The token is passed through to the request, and
        /// cancellation-shaped exceptions leave the flag on, as in the public variant.
        /// </summary>
        private async Task<TResult> DoRequestAsync<TResult>(Func<RestClientParams, CancellationToken, Task<TResult>> requestFuncAsync,
            RestClientParams restClientParams,
            CancellationToken token,
            [CallerMemberName] string invokingMethodName = null)
        {
            if (!IsInitialized)
            {
                throw new ServiceIsNotInitializedException(this.GetType());
            }

            try
            {
                TResult result;
                if (IsNetworkConnectivityAvailable)
                {
                    result = await requestFuncAsync(restClientParams, token);
                    _apiCacheManager.UpdateCache(invokingMethodName, result);
                }
                else
                {
                    result = _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
                }

                return result;
            }
            catch (NetworkException ex)
            {
                if (ex.InnerException == null || !(ex.InnerException is TaskCanceledException) || ex.InnerException.Message == Resources.ConnectionErrorMessage)
                {
                    // this means the network is really gone, so save the state to not run it again for every request
                    IsNetworkConnectivityAvailable = false;
                }

                _loggerService.Log(ex, LogLevel.Error);
                return _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
            }
        }

        /// <summary>
        /// The paged variant without a token. Here every NetworkException turns the flag off.
        /// </summary>
        private async Task<TResult> DoRequestAsync<TResult>(Func<RestClientParams, PagingParam, Task<TResult>> requestFuncAsync,
            RestClientParams restClientParams,
            PagingParam pagingParam,
            [CallerMemberName] string invokingMethodName = null)
        {
            if (!IsInitialized)
            {
                throw new ServiceIsNotInitializedException(this.GetType());
            }

            try
            {
                TResult result;
                if (IsNetworkConnectivityAvailable)
                {
                    result = await requestFuncAsync(restClientParams, pagingParam);
                    _apiCacheManager.UpdateCache(invokingMethodName, result);
                }
                else
                {
                    result = _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
                }

                return result;
            }
            catch (NetworkException ex)
            {
                // this means the network is really gone, so save the state to not run it again for every request
                IsNetworkConnectivityAvailable = false;
                _loggerService.Log(ex, LogLevel.Error);
                return _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
            }
        }

        /// <summary>
        /// The paged, cancellable variant. Cancellation-shaped NetworkExceptions leave the flag on,
        /// as in the other cancellable variants.
        /// </summary>
        private async Task<TResult> DoRequestAsync<TResult>(Func<RestClientParams, PagingParam, CancellationToken, Task<TResult>> requestFuncAsync,
            RestClientParams restClientParams,
            PagingParam pagingParam,
            CancellationToken token,
            [CallerMemberName] string invokingMethodName = null)
        {
            if (!IsInitialized)
            {
                throw new ServiceIsNotInitializedException(this.GetType());
            }

            try
            {
                TResult result;
                if (IsNetworkConnectivityAvailable)
                {
                    result = await requestFuncAsync(restClientParams, pagingParam, token);
                    _apiCacheManager.UpdateCache(invokingMethodName, result);
                }
                else
                {
                    result = _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
                }

                return result;
            }
            catch (NetworkException ex)
            {
                if (ex.InnerException == null || !(ex.InnerException is TaskCanceledException) || ex.InnerException.Message == Resources.ConnectionErrorMessage)
                {
                    // this means the network is really gone, so save the state to not run it again for every request
                    IsNetworkConnectivityAvailable = false;
                }

                _loggerService.Log(ex, LogLevel.Error);
                return _apiCacheManager.RestoreFromCache<TResult>(invokingMethodName);
            }
        }

        /// <summary>
        /// Wrapped by CheckNetworkConnectivityAsync, which times it and stores the answer.
        /// </summary>
        private async Task<bool> CheckNetworkConnectivityInternalAsync()
        {
            return await PingHelper.IsInternetAvailableAsync(PingUri, _loggerService, _telemetryService);
        }

        /// <summary>
        /// Builds a suggest request for search/v3/suggest, limited to five entries. Query history
        /// is always requested, and matches are wrapped in the special highlight character on both
        /// sides. The content and coaching sources, each restricted to a fixed list of object
        /// types, are added only when text was typed.
        /// </summary>
        public async Task<List<AutocompleteResult>> AutocompleteFromImprovedSearchAsync(string searchedText, CancellationToken token)
        {
            if (_lannoliaSessionId == null)
            {
                _lannoliaSessionId = Guid.NewGuid().ToString();
            }

            var coachingTypes = new List<string> { "course", "path", "pitch", "lesson" };
            var coachingOptions = new DataSourceRestriction()
            {
                SourceName = "coaching",
                FilterOptions = coachingTypes.Select(x => new FilterOption() { ObjectType = x }).ToList()
            };
            var contentTypes = new List<string> { "audio", "document", "3d-model", "node", "page", "photo", "url", "video", "webapp" };
            var contentOptions = new DataSourceRestriction()
            {
                SourceName = "content",
                FilterOptions = contentTypes.Select(x => new FilterOption() { ObjectType = x }).ToList()
            };

            var improvedSearchAutocompleteRequest = new ImprovedSearchAutocompleteRequest()
            {
                Query = searchedText,
                Limit = 5,
                DataSourceRestrictions = new List<DataSourceRestriction>
                {
                    new DataSourceRestriction()
                    {
                        SourceName = "query-history",
                        FilterOptions = new List<FilterOption> { new FilterOption() { ObjectType = "history" } }
                    }
                },
                HighlightOption = new HighlightOption
                {
                    PreTag = Consts.SpecialHighlightCharacter,
                    PostTag = Consts.SpecialHighlightCharacter
                }
            };

            // With empty text, only history suggestions are requested.
            if (searchedText.IsNotNullOrEmpty())
            {
                improvedSearchAutocompleteRequest.DataSourceRestrictions.Add(contentOptions);
                improvedSearchAutocompleteRequest.DataSourceRestrictions.Add(coachingOptions);
            }

            var content = new StringContent(JsonConvert.SerializeObject(improvedSearchAutocompleteRequest,
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore
                }), Encoding.UTF8,
                "application/json");

            var uriBuilder = UriApi.Append("search/v3/suggest");
            var restClientParams = new RestClientParams
            {
                Content = content,
                RequestUri = uriBuilder,
                AdditionalHeaders = new Dictionary<string, string> { { "X-Lannolia-Search-Session-Id", _lannoliaSessionId } }
            };

            var result = await DoRequestAsync(_restClient.PostAsync<AutocompleteResponseObject>, restClientParams, token);
            var autoCompleteResults = new List<AutocompleteResult>();
            // Offline gives an empty list instead of cached suggestions.
            if (!IsNetworkConnectivityAvailable)
            {
                return autoCompleteResults;
            }


            // Each suggestion becomes a History entry when it came from the query-history source,
            // and a Content entry otherwise.
            foreach (var suggestResult in result.SuggestResults)
            {
                autoCompleteResults.Add(new AutocompleteResult()
                {
                    AssetId = suggestResult.Object.Id,
                    Label = suggestResult.Title,
                    SuggestionType = suggestResult.Metadata.SourceName == "query-history" ? AutocompleteType.History : AutocompleteType.Content,
                    Type = suggestResult.Object.Type
                });
            }

            return autoCompleteResults;
        }
    }
}
