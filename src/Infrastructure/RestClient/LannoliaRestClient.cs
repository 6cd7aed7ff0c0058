/*
 * Wraps HttpClient for JSON REST calls. Every public Get, Post and Put helper funnels into the
 * private SendAsync, which builds a request message with an authorization header, optional extra
 * headers and an optional If-None-Match ETag, then sends it through SendMessageAsync. On a 401, it
 * refreshes the access token through RefreshTokenFunc and retries once with a buffered copy of the
 * body. A 304 reply yields an empty ResponseContent marked as unmodified; any other reply is read
 * as text, checked for success, logged and deserialized with Json.NET. The typed helpers then
 * unwrap nested envelope objects or turn them into page objects that carry the ETag and
 * last-modified values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public abstract class LannoliaRestClient
    {
        protected readonly ILoggerService _loggerService;
        protected readonly ITelemetryService _telemetryService;

        protected LannoliaRestClient(ILoggerService loggerService, ITelemetryService telemetryService)
        {
            _loggerService = loggerService;
            _telemetryService = telemetryService;
        }

        /// <summary>
        /// Called only when a request comes back 401. It must be assigned before that happens, or
        /// the request fails with InvalidOperationException. If it returns a null session, the call
        /// yields an empty result instead of retrying.
        /// </summary>
        public Func<Task<Session>> RefreshTokenFunc { get; set; }

        /// <summary>
        /// Builds a new client on every read. Each send therefore gets a client whose default
        /// Authorization is the AuthorizationHeader value at that moment, plus a User-Agent
        /// carrying the assembly version. An Authorization header set on the request message itself
        /// takes precedence over the default for that request.
        /// </summary>
        protected HttpClient HttpClient
        {
            get
            {
                var client = HttpClientBuilder.CreateClient(Consts.DefaultRestClientTimeout, false);
                AssignAuthorizationHeader(client, AuthorizationHeader);
                client.DefaultRequestHeaders.Add("User-Agent", $"Outlook plugin v{AssemblyHelper.GetCurrentAssemblyVersion()}");
                return client;
            }
        }

        /// <summary>
        /// Supplied by the subclass and placed on the first attempt of every request. The retry
        /// after a refresh uses a fresh Bearer header instead.
        /// </summary>
        public abstract AuthenticationHeaderValue CurrentAuthHeader { get; }

        /// <summary>
        /// Replaced with the new Bearer token after each successful refresh. It is only used as the
        /// client-level default header.
        /// </summary>
        public AuthenticationHeaderValue AuthorizationHeader { get; set; }

        /// <summary>
        /// Wraps the arguments in RestClientParams, leaves its other members at their initial
        /// values and sends without cancellation.
        /// </summary>
        public async Task<TResponse> PostAsync<TResponse>(
            Uri requestUri,
            HttpContent content = null,
            JsonSerializerSettings serializerSettings = null)
        {
            var restClientParams = new RestClientParams
            {
                Content = content,
                RequestUri = requestUri,
                SerializerSettings = serializerSettings
            };

            return await PostAsync<TResponse>(restClientParams);
        }

        public async Task<TResponse> PostAsync<TResponse>(RestClientParams restClientParams)
        {
            return await PostAsync<TResponse>(restClientParams, CancellationToken.None);
        }

        public async Task<TResponse> PostAsync<TResponse>(RestClientParams restClientParams, CancellationToken token)
        {
            // Drops the ETag data and returns only the deserialized body. The body is default
            // after a 304, a null refreshed session, a failed deserialization or a suppressed
            // error status.
            return (await SendAsync<TResponse>(HttpMethod.Post, restClientParams, token)).Response;
        }

        public async Task<TResponse> PostSingleItemAsync<TResponse>(RestClientParams restClientParams) where TResponse : class
        {
            // The body is read as a SingleItemResponse envelope, and its inner item is returned.
            // The result is null when the envelope is missing.
            var response = await PostAsync<SingleItemResponse<TResponse>>(restClientParams);

            return response?.Response;
        }


        public async Task<ResponseContent<TResponse>> GetAsync<TResponse>(RestClientParams restClientParams)
        {
            return await GetAsync<TResponse>(restClientParams, CancellationToken.None);
        }

        public async Task<ResponseContent<TResponse>> GetAsync<TResponse>(RestClientParams restClientParams, CancellationToken token)
        {
            return await SendAsync<TResponse>(HttpMethod.Get, restClientParams, token);
        }

        public async Task<ResponseContent<TResponse>> GetAsync<TResponse>(
            Uri requestUri,
            JsonSerializerSettings serializerSettings = null)
        {
            var restClientParams = new RestClientParams
            {
                RequestUri = requestUri,
                SerializerSettings = serializerSettings
            };

            return await GetAsync<TResponse>(restClientParams);
        }

        public async Task<List<TResponse>> GetCollectionAsync<TResponse>(Uri collectionRequestUri)
        {
            var restClientParams = new RestClientParams
            {
                RequestUri = collectionRequestUri
            };

            return await GetCollectionAsync<TResponse>(restClientParams);
        }

        public async Task<List<TResponse>> GetCollectionAsync<TResponse>(RestClientParams restClientParams)
        {
            return await GetCollectionAsync<TResponse>(restClientParams, CancellationToken.None);
        }

        public async Task<List<TResponse>> GetCollectionAsync<TResponse>(RestClientParams restClientParams, CancellationToken token)
        {
            var response = await GetAsync<CollectionResponseBody<TResponse>>(restClientParams, token);

            // Unwraps three levels: ResponseContent, the CollectionResponseBody envelope and its
            // CollectionResponse, ending at Items. A missing level, including after a 304, gives
            // null rather than an empty list.
            return response?.Response?.Response?.Items;
        }

        public async Task<CollectionResponse<TResponse>> GetMyUploadsCollectionAsync<TResponse>(RestClientParams restClientParams, CancellationToken token)
        {
            var response = await GetAsync<CollectionResponseBody<TResponse>>(restClientParams, token);

            // Returns the whole CollectionResponse rather than just its Items.
            return response?.Response?.Response;
        }

        public async Task<List<TResponse>> GetMyTagsCollectionAsync<TResponse>(Uri collectionTagsRequestUri)
        {
            var restClientParams = new RestClientParams
            {
                RequestUri = collectionTagsRequestUri
            };

            var response = await GetAsync<TagsCollectionResponseBody<TResponse>>(restClientParams);

            return response?.Response?.Response?.Items;
        }

        public async Task<List<TResponse>> GetAllTagsCollectionAsync<TResponse>(Uri collectionTagsRequestUri)
        {
            var restClientParams = new RestClientParams
            {
                RequestUri = collectionTagsRequestUri
            };

            // The JSON is read straight into CollectionResponse with no body envelope, so only two
            // levels are unwrapped.
            var response = await GetAsync<CollectionResponse<TResponse>>(restClientParams);

            return response?.Response?.Items;
        }

        public async Task<List<TResponse>> GetTagCategoriesCollectionAsync<TResponse>(Uri tagCategoriesRequestUri)
        {
            var restClientParams = new RestClientParams
            {
                RequestUri = tagCategoriesRequestUri
            };

            var response = await GetAsync<CollectionResponse<TResponse>>(restClientParams);

            return response?.Response?.Items;
        }

        public async Task<PageContent<TResponse>> GetPageAsync<TResponse>(
            RestClientParams restClientParams,
            PagingParam pagingParam,
            CancellationToken token)
        {
            // SendAsync always returns a ResponseContent or throws, so collectionResult is not
            // null here. Its Response can be null, and FormatPage then yields a page with null
            // Items and a count of 0.
            var collectionResult = await GetAsync<CollectionResponseBody<TResponse>>(restClientParams, token);

            var pageContent = FormatPage(collectionResult.Response, pagingParam);
            // The ETag is kept on the page so the caller can pass it back as ETagCachedValue and
            // get a 304 when nothing changed.
            pageContent.ETagValue = collectionResult.ETagValue;
            pageContent.LastModifiedValue = collectionResult.LastModified;

            return pageContent;
        }

        public async Task<PageSearchContent<TResponse>> GetSearchPageAsync<TResponse>(RestClientParams restClientParams, PagingParam pagingParam)
        {
            return await GetSearchPageAsync<TResponse>(restClientParams, pagingParam, CancellationToken.None);
        }

        public async Task<PageSearchContent<TResponse>> GetSearchPageAsync<TResponse>(
            RestClientParams restClientParams,
            PagingParam pagingParam,
            CancellationToken token)
        {
            var searchResult = await GetAsync<SearchResponseBody<TResponse>>(restClientParams, token);
            // A null body, as after a 304, gives a page with zero counts and null queries.
            var pageSearchContent = FormatSearchPage(searchResult.Response, pagingParam);
            pageSearchContent.ETagValue = searchResult.ETagValue;
            pageSearchContent.LastModifiedValue = searchResult.LastModified;

            return pageSearchContent;
        }

        public async Task<TResponse> GetSingleItemAsync<TResponse>(RestClientParams restClientParams, CancellationToken token) where TResponse : class
        {
            var response = await GetAsync<SingleItemResponse<TResponse>>(restClientParams, token);

            return response?.Response?.Response;
        }

        public async Task<TResponse> GetSingleItemAsync<TResponse>(Uri collectionRequestUri) where TResponse : class
        {
            var response = await GetAsync<SingleItemResponse<TResponse>>(collectionRequestUri);

            return response?.Response?.Response;
        }

        public async Task<TResponse> PutAsync<TResponse>(RestClientParams restClientParams)
        {
            // PUT has no cancellation overload and always sends with CancellationToken.None.
            return (await SendAsync<TResponse>(HttpMethod.Put, restClientParams)).Response;
        }

        public async Task<TResponse> PutSingleItemAsync<TResponse>(RestClientParams restClientParams) where TResponse : class
        {
            var response = await PutAsync<SingleItemResponse<TResponse>>(restClientParams);

            return response?.Response;
        }

        /// <summary>
        /// Deserialization failures are logged and swallowed, so malformed JSON returns default
        /// rather than throwing.
        /// </summary>
        protected TResponse ProcessResponse<TResponse>(string serializedContent, JsonSerializerSettings serializerSettings = null)
        {
            TResponse result = default;

            try
            {
                result = serializerSettings == null
                    ? JsonConvert.DeserializeObject<TResponse>(serializedContent)
                    : JsonConvert.DeserializeObject<TResponse>(serializedContent, serializerSettings);
            }
            catch (Exception ex)
            {
                _loggerService.Log(ex, LogLevel.Error);
            }

            return result;
        }

        protected void AssignAuthorizationHeader(HttpClient client, AuthenticationHeaderValue authHeader)
        {
            client.DefaultRequestHeaders.Authorization = authHeader;
        }

        protected void LogRequestUri(string method, Uri requestUri)
        {
            // The level check comes first, so the message string is only built when Debug output
            // is enabled.
            if (_loggerService.LogLevel <= LogLevel.Debug)
            {
                _loggerService.Log($"----Start {method} Request. Uri: {requestUri}-----", LogLevel.Debug);
            }
        }

        protected void LogRequestHeaders(string headers)
        {
            if (_loggerService.LogLevel <= LogLevel.Debug)
            {
                _loggerService.Log("----Headers: " + headers + "-----", LogLevel.Debug);
            }
        }

        protected void LogStatusCode(HttpStatusCode statusCode, Uri requestUri, Stopwatch stopwatch = null)
        {
            if (_loggerService.LogLevel <= LogLevel.Debug)
            {
                _loggerService.Log($"Status code '({(int)statusCode}) - {statusCode}' for request '{requestUri}'", LogLevel.Debug);
            }

            // Timing is logged at Info whenever a stopwatch is passed, independent of the Debug
            // check above.
            if (stopwatch != null)
            {
                _loggerService.Log($"Request took {stopwatch.ElapsedMilliseconds} ms, Status Code: {statusCode} for request '{requestUri}'", LogLevel.Info);
            }
        }

        protected void LogErrorFromContent(string responseContent)
        {
            _loggerService.Log("Error from content: '" + responseContent + "'", LogLevel.Error);
        }

        protected AuthenticationHeaderValue GetAuthorizationHeader(string accessToken)
        {
            // The access token is sent under the Bearer scheme.
            return new AuthenticationHeaderValue("Bearer", accessToken);
        }

        /// <summary>
        /// Reads the body before checking the status, so the same text can be logged or reported on
        /// failure and still deserialized afterwards.
        /// </summary>
        private async Task<TResponse> ProcessResponseAsync<TResponse>(HttpResponseMessage response, RestClientParams restClientParams)
        {
            TResponse result = default;
            // When the response has no content object, default is returned before the status is
            // looked at.
            if (response.Content == null)
            {
                return result;
            }

            var resultContent = await response.Content.ReadAsStringAsync();

            try
            {
                // Throws HttpRequestException for any status outside 200–299; the catch below
                // decides whether it escapes.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // 401 and 400 are kept out of telemetry. Other failures are reported with the
                // action, URI, method and body attached.
                if (response.StatusCode != HttpStatusCode.Unauthorized
                    && response.StatusCode != HttpStatusCode.BadRequest)
                {
                    var exceptionMetadata = new ExceptionMetadata();
                    exceptionMetadata.AddAction("Requesting data from the server");
                    exceptionMetadata.AddUri(restClientParams.RequestUri.ToString());
                    exceptionMetadata.AddRequestMethod(response.RequestMessage?.Method);
                    exceptionMetadata.AddEntry("Result content", resultContent);
                    await _telemetryService.NotifyAsync(ex, exceptionMetadata);
                }

                // The status code travels in the exception's Data, so callers that catch the
                // rethrown exception can read it.
                ex.Data.Add("statusCode", response.StatusCode);
                LogErrorForRequestMessage(response.RequestMessage);
                LogErrorFromContent(resultContent);
                // Without this flag, the failure is only logged, and the error body is still
                // deserialized into TResponse below. That may give default or an object built from
                // the error JSON.
                if (restClientParams.ReThrowExceptionOnErrorCode)
                {
                    throw;
                }
            }

            // ProcessResponse already catches its own exceptions, so this handler is a second
            // guard.
            try
            {
                result = ProcessResponse<TResponse>(resultContent, restClientParams.SerializerSettings);
            }
            catch (Exception ex)
            {
                _loggerService.Log(ex, LogLevel.Error);
            }

            return result;
        }

        private void LogErrorForRequestMessage(HttpRequestMessage requestMesage)
        {
            // Only the scheme is written; fixed text stands in for the token, so the token is kept
            // out of the log.
            _loggerService.Log(
                $"Authorization header used: '{requestMesage.Headers?.Authorization?.Scheme} masked_content'", LogLevel.Error);
            _loggerService.Log($"Request uri: '{requestMesage.RequestUri}'", LogLevel.Error);
        }

        private PageContent<TResponse> FormatPage<TResponse>(
            CollectionResponseBody<TResponse> collectionResult,
            PagingParam pagingParam)
        {
            var collectionResponse = collectionResult?.Response?.Items;
            // The count comes from the list returned for this page, not from a server field. For
            // example, 25 returned items give 25, and a missing list gives 0.
            var itemsNumber = (uint)(collectionResponse?.Count ?? 0);
            return new PageContent<TResponse>
            {
                PageNumber = pagingParam.PageNumber,
                Items = collectionResponse,
                ItemsNumber = itemsNumber
            };
        }

        private PageSearchContent<TResponse> FormatSearchPage<TResponse>(
            SearchResponseBody<TResponse> searchResult,
            PagingParam pagingParam)
        {
            var collectionResponse = searchResult?.Response?.Results?.Items;
            // Here the counts come from the server's Count fields rather than the list length. A
            // null chain becomes a null object, which Convert.ToUInt32 turns into 0.
            var itemsNumber = Convert.ToUInt32(searchResult?.Response?.Results?.Count);
            var alternativeItemsNumber = Convert.ToUInt32(searchResult?.Response?.AlternativeResults?.Count);
            string searchedQuery = searchResult?.Response?.Results?.Query;
            string alternativeQuery = searchResult?.Response?.AlternativeResults?.Query;
            return new PageSearchContent<TResponse>
            {
                PageNumber = pagingParam.PageNumber,
                Items = collectionResponse,
                ItemsNumber = itemsNumber,
                SearchedQuery = searchedQuery,
                AlternativeItemsNumber = alternativeItemsNumber,
                AlternativeQuery = alternativeQuery
            };
        }

        private void LogRequestUri(HttpMethod method, Uri requestUri)
        {
            LogRequestUri(method.ToString(), requestUri);
        }

        private void LogRequestHeaders(HttpRequestHeaders headers)
        {
            // Authorization and Set-Cookie are filtered out before the remaining message headers
            // are serialized to JSON. Client default headers such as User-Agent are not in this
            // collection, so they are not logged here.
            LogRequestHeaders(
                JsonConvert.SerializeObject(
                    headers.Where(x => x.Key != "Authorization" && x.Key != "Set-Cookie")));
        }

        private void LogRequestResponse<TResult>(TResult response)
        {
            if (_loggerService.LogLevel <= LogLevel.Debug)
            {
                // Serializes the whole deserialized result, so large bodies produce large debug
                // entries.
                var serializedResponse = JsonConvert.SerializeObject(response, Formatting.None, new JsonSerializerSettings());
                _loggerService.Log(serializedResponse, LogLevel.Debug);
            }
        }

        /// <summary>
        /// Refreshes the session once and resends. The retried response is returned as is, so a
        /// second 401 does not trigger another refresh.
        /// </summary>
        private async Task<HttpResponseMessage> TryRefreshToken(
            HttpMethod method,
            RestClientParams restClientParams,
            CancellationToken token)
        {
            if (RefreshTokenFunc != null)
            {
                _loggerService.Log("Token expired. Refreshing token and retry request.", LogLevel.Info);
                var session = await RefreshTokenFunc();

                // A null session means no refresh happened; SendAsync turns the null return into
                // an empty ResponseContent.
                if (session == null)
                {
                    return default;
                }

                // The new session is broadcast through the MVVM Light default messenger to any
                // recipient registered for Session.
                Messenger.Default.Send(session);
                AuthorizationHeader = GetAuthorizationHeader(session.AccessToken);
                // Passing the token explicitly makes CreateHttpMessage attach it directly instead
                // of reading CurrentAuthHeader.
                var httpMessageRetry = CreateHttpMessage(method, restClientParams, session.AccessToken);
                _loggerService.Log("Run request once again after refreshing access token.", LogLevel.Info);

                return await SendMessageAsync(httpMessageRetry, token);
            }

            _loggerService.Log("Cannot refresh access token. RefreshTokenFunc is set to null", LogLevel.Error);
            // Reached only when RefreshTokenFunc is null.
            throw new InvalidOperationException("Crm token refresh failed. Relogin required.");
        }

        /// <summary>
        /// A request message can be sent only once, so a new one is built for the first attempt and
        /// again for the retry.
        /// </summary>
        private HttpRequestMessage CreateHttpMessage(HttpMethod method, RestClientParams restClientParams, string accessToken = null)
        {
            var httpMessage = new HttpRequestMessage
            {
                Content = restClientParams.Content,
                RequestUri = restClientParams.RequestUri,
                Method = method
            };

            // An empty token counts as missing and falls back to CurrentAuthHeader.
            if (accessToken.IsNotNullOrEmpty())
            {
                httpMessage.Headers.Authorization = GetAuthorizationHeader(accessToken);
            }
            else
            {
                httpMessage.Headers.Authorization = CurrentAuthHeader;
            }

            var additionaleHeaders = restClientParams.AdditionalHeaders;
            if (additionaleHeaders != null)
            {
                foreach (var header in additionaleHeaders)
                {
                    // HttpRequestHeaders.Add validates the header and throws for content header
                    // names such as Content-Type, so those must be set on the content instead.
                    httpMessage.Headers.Add(header.Key, header.Value);
                }
            }

            if (restClientParams.ETagCachedValue.IsNotNullOrEmpty())
            {
                // With a cached ETag, the server may answer 304 Not Modified, which SendAsync
                // returns without a body.
                httpMessage.Headers.Add("If-None-Match", restClientParams.ETagCachedValue);
            }

            return httpMessage;
        }

        /// <summary>
        /// HTTP error statuses come back as ordinary responses. Only transport failures become
        /// exceptions, with timeouts and connection errors wrapped in NetworkException.
        /// </summary>
        private async Task<HttpResponseMessage> SendMessageAsync(HttpRequestMessage message, CancellationToken token)
        {
            var requestUri = message.RequestUri;
            LogRequestUri(message.Method, requestUri);
            LogRequestHeaders(message.Headers);
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // This placeholder is always replaced, or an exception leaves the method first, so it
            // is never returned.
            var response = new HttpResponseMessage();
            try
            {
                response = await HttpClient.SendAsync(message, token);

            }
            catch (TaskCanceledException ex)
            {
                // If the caller's token was cancelled, this is real cancellation and is rethrown
                // unchanged. Otherwise, as when the client timeout elapses, it is reported as a
                // network error.
                if (token.IsCancellationRequested)
                {
                    throw;
                }
                _telemetryService.Notify(ex);
                _loggerService.Log($"TaskCanceled on uri {requestUri}", LogLevel.Info);
                throw new NetworkException(Resources.ConnectionErrorMessage, ex);
            }
            catch (HttpRequestException ex)
            {
                _telemetryService.Notify(ex);
                throw new NetworkException(Resources.ConnectionErrorMessage, ex);
            }
            catch (Exception ex)
            {
                _telemetryService.Notify(ex);
                throw;
            }
            finally
            {
                // Stopped in finally so timing also ends on failure, though it is only logged for
                // completed sends.
                stopwatch.Stop();
            }

            LogStatusCode(response.StatusCode, requestUri, stopwatch);

            return response;
        }

        private async Task<ResponseContent<TResponse>> SendAsync<TResponse>(
            HttpMethod method,
            RestClientParams restClientParams)
        {
            return await SendAsync<TResponse>(method, restClientParams, CancellationToken.None);
        }

        /// <summary>
        /// Buffers the body into a MemoryStream so the retry after a 401 gets its own content
        /// object instead of reusing the one sent with the first message.
        /// </summary>
        private async Task<HttpContent> CloneHttpContentAsync(HttpContent content)
        {
            if (content == null)
            {
                return null;
            }

            var ms = new MemoryStream();
            await content.CopyToAsync(ms).ConfigureAwait(false);
            // Rewinds the stream so the clone is read from the start.
            ms.Position = 0;

            var clone = new StreamContent(ms);
            // Copies content headers such as Content-Type, so the retried body goes out with the
            // same headers.
            foreach (var header in content.Headers)
            {
                clone.Headers.Add(header.Key, header.Value);
            }

            return clone;
        }

        private async Task<ResponseContent<TResponse>> SendAsync<TResponse>(
            HttpMethod method,
            RestClientParams restClientParams,
            CancellationToken token)
        {
            var requestUri = restClientParams.RequestUri;
            // The copy is taken on every call, before the first send, even though only a 401 uses
            // it.
            var clonedContent = await CloneHttpContentAsync(restClientParams.Content);
            var clonedRestClientParams = new RestClientParams(
                requestUri,
                clonedContent,
                restClientParams.SerializerSettings,
                restClientParams.AdditionalHeaders,
                restClientParams.ETagCachedValue,
                restClientParams.ReThrowExceptionOnErrorCode);
            // The first attempt uses the original params and content; the cloned params serve only
            // the retry.
            var message = CreateHttpMessage(method, restClientParams);
            var response = await SendMessageAsync(message, token);

            // Only 401 gets special handling here; other error statuses go on to
            // ProcessResponseAsync.
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    var responseMessage = await TryRefreshToken(method, clonedRestClientParams, token);
                    if (responseMessage != null)
                    {
                        response = responseMessage;
                    }
                    else
                    {
                        // A refresh that produced no session yields an empty result instead of an
                        // error.
                        return new ResponseContent<TResponse> { Response = default };
                    }

                    break;
            }

            // The ETag is read before the 304 check, so it is returned in both cases.
            var etagValue = response.GetEntityTagValue();
            if (response.StatusCode == HttpStatusCode.NotModified)
            {
                // A 304 has no body: the result is flagged as not modified, and Response stays
                // default.
                return new ResponseContent<TResponse>(isContentModified: false) { ETagValue = etagValue };
            }

            var result = await ProcessResponseAsync<TResponse>(response, restClientParams);
            // Responses from any path containing api/v3/oauth2 are never written to the debug log.
            if (!restClientParams.RequestUri.AbsolutePath.Contains("api/v3/oauth2"))
            {
                LogRequestResponse(result);
            }

            return new ResponseContent<TResponse> { ETagValue = etagValue, Response = result };
        }
    }
}
