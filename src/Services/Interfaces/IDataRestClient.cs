/*
 * Declares the HTTP client the services use to reach the server with JSON payloads. Most calls
 * come as overload sets: one taking a raw Uri with optional JsonSerializerSettings, one taking
 * RestClientParams, and often one also taking a CancellationToken. Results come back as the bare
 * type, wrapped in ResponseContent, as lists, as a CollectionResponse, or as page types for paged
 * and search requests. Images come back as an HttpWebResponse, and files are uploaded from a local
 * path.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IDataRestClient
    {
        /// <summary>
        /// A delegate the owner assigns, producing a fresh Session asynchronously; ResetSession
        /// takes the same Session type.
        /// </summary>
        Func<Task<Session>> RefreshTokenFunc { get; set; }

        Task<TResponse> PostAsync<TResponse>(Uri requestUri, HttpContent content = null, JsonSerializerSettings serializerSettings = null);
        Task<TResponse> PostAsync<TResponse>(RestClientParams restClientParams);
        Task<TResponse> PostAsync<TResponse>(RestClientParams restClientParams, CancellationToken token);
        Task<TResponse> PostSingleItemAsync<TResponse>(RestClientParams restClientParams) where TResponse : class;

        Task<ResponseContent<TResponse>> GetAsync<TResponse>(RestClientParams restClientParams);
        Task<ResponseContent<TResponse>> GetAsync<TResponse>(RestClientParams restClientParams, CancellationToken token);
        Task<ResponseContent<TResponse>> GetAsync<TResponse>(Uri requestUri, JsonSerializerSettings serializerSettings = null);

        Task<List<TResponse>> GetCollectionAsync<TResponse>(Uri collectionRequestUri);
        Task<List<TResponse>> GetCollectionAsync<TResponse>(RestClientParams restClientParams);
        Task<List<TResponse>> GetCollectionAsync<TResponse>(RestClientParams restClientParams, CancellationToken token);
        Task<CollectionResponse<TResponse>> GetMyUploadsCollectionAsync<TResponse>(RestClientParams restClientParams, CancellationToken token);
        Task<List<TResponse>> GetMyTagsCollectionAsync<TResponse>(Uri collectionTagsRequestUri);
        Task<List<TResponse>> GetAllTagsCollectionAsync<TResponse>(Uri collectionTagsRequestUri);
        Task<List<TResponse>> GetTagCategoriesCollectionAsync<TResponse>(Uri tagCategoriesRequestUri);

        /// <summary>
        /// The PagingParam carries a page number and a page size; the search tab builds one from a
        /// zero-based page index and its default search page size.
        /// </summary>
        Task<PageContent<TResponse>> GetPageAsync<TResponse>(RestClientParams restClientParams, PagingParam pagingParam, CancellationToken token);
        Task<PageSearchContent<TResponse>> GetSearchPageAsync<TResponse>(RestClientParams restClientParams, PagingParam pagingParam);

        Task<TResponse> GetSingleItemAsync<TResponse>(RestClientParams restClientParams, CancellationToken token) where TResponse : class;
        Task<TResponse> GetSingleItemAsync<TResponse>(Uri collectionRequestUri) where TResponse : class;
        Task<TResponse> PutSingleItemAsync<TResponse>(RestClientParams restClientParams) where TResponse : class;

        /// <summary>
        /// entityTag and fileTitle default to null; the raw HttpWebResponse is handed back for the
        /// caller to read and dispose.
        /// </summary>
        Task<HttpWebResponse> GetImageAsync(string uri, string entityTag = null, string fileTitle = null);
        Task<TResponse> UploadFileAsync<TResponse>(Uri requestUri, string filePath, string materialisedPath) where TResponse : class;

        void ResetSession(Session currentSession);
    }
}
