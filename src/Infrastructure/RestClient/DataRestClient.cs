/*
 * REST client for data calls authenticated with the session's bearer token. It downloads images
 * with HttpWebRequest, following redirects by hand so the token reaches only the same host. Files
 * go up as multipart POST through RestSharp, and on a 401 the token is refreshed once and the
 * upload repeated. Proxy settings come from HttpClientBuilder.CreateProxy. Tokens are read from
 * SessionRepository on every request, so a refreshed session applies without rebuilding the
 * client.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RestSharp;
using Lannolia.OutlookDesktopAddIn.Exceptions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Services.Implementations;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public class DataRestClient : LannoliaRestClient,  IDataRestClient
    {
        public DataRestClient(ILoggerService loggerService, ITelemetryService telemetryService) : base(loggerService, telemetryService)
        {
            // The session may be absent at construction; the token is then null and handed on as
            // null.
            AuthorizationHeader = GetAuthorizationHeader(SessionRepository.CurrentSession?.AccessToken);
        }
        /// <summary>
        /// Reads the session on every access, unlike AuthorizationHeader, which keeps the value
        /// captured in the constructor or ResetSession.
        /// </summary>
        public override AuthenticationHeaderValue CurrentAuthHeader => GetAuthorizationHeader(SessionRepository.CurrentSession?.AccessToken);

        private HttpWebRequest GetWebRequest(Uri requestUri, int timeout = 20000, string entityTag = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUri);

            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.UserAgent = $"Outlook plugin v{AssemblyHelper.GetCurrentAssemblyVersion()}";
            // Redirects are turned off so DownloadImageAsync can decide per hop whether to resend
            // the Authorization header.
            request.AllowAutoRedirect = false;
            // CreateProxy returns null when no proxy is configured or its settings fail to load,
            // and a null Proxy sends the request directly.
            request.Proxy = HttpClientBuilder.CreateProxy();

            // Dereferences CurrentSession without a null check, so calling this with no session
            // throws a NullReferenceException.
            request.Headers.Add("Authorization", $"Bearer {SessionRepository.CurrentSession.AccessToken}");
            // If-None-Match is sent only when the tag passes IsNotNullOrEmpty, so a null or empty
            // tag makes an ordinary unconditional request.
            if (entityTag.IsNotNullOrEmpty())
            {
                request.Headers.Add("If-None-Match", entityTag ?? "");
            }

            request.Timeout = timeout;
            // The lease and idle limits apply to the ServicePoint, which .NET shares by host, so
            // they affect other requests to that host too.
            request.ServicePoint.ConnectionLeaseTimeout = timeout;
            request.ServicePoint.MaxIdleTime = timeout;
            return request;
        }

        /// <param name="entityTag">
        /// 
        /// The entityTag for the requested image, different entityTag will make the web request perform a normal request without caching.
        /// 
        /// </param>
        public async Task<HttpWebResponse> GetImageAsync(string uri, string entityTag = null, string fileTitle = null)
        {
            // The Uri is built before any try block, so a malformed address throws to the caller
            // without being logged or reported.
            var requestUri = new Uri(uri);
            return await DownloadImageAsync(requestUri, entityTag, fileTitle, true);
        }

        private async Task<HttpWebResponse> DownloadImageAsync(Uri requestUri, string entityTag, string fileTitle, bool includeAuthorization)
        {
            // Image downloads use a 7-second timeout, not the 20-second default.
            var request = GetWebRequest(requestUri, 7000, entityTag);
            // Redirects to another host call this with includeAuthorization false, so the bearer
            // token is removed before sending.
            if (!includeAuthorization)
            {
                request.Headers.Remove("Authorization");
            }
            request.Method = WebRequestMethods.Http.Get;

            var stopwatch = new System.Diagnostics.Stopwatch();
            try
            {
                LogRequestUri("Get", requestUri);
                stopwatch.Start();
                // Adapts the Begin/End pair of HttpWebRequest to a Task so the download can be
                // awaited.
                var getResponse = await Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, null);
                stopwatch.Stop();
                var response = (HttpWebResponse)getResponse;

                LogStatusCode(response.StatusCode, requestUri, stopwatch);

                // A Location header is followed whatever the status code, because automatic
                // redirects are off.
                string location = response.Headers["Location"];
                if (location != null)
                {
                    _loggerService.Log($"Redirecting: '{requestUri}' ---> '{location}'", LogLevel.Info);
                    var redirectUri = new Uri(requestUri, location);
                    var keepAuthorization = includeAuthorization
                        && Uri.Compare(requestUri, redirectUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
                    // The redirect response is released so its connection goes back to the pool.
                    response.Dispose();
                    // The redirected request carries no entity tag and no file title, so it is
                    // unconditional and its telemetry lacks the title.
                    return await DownloadImageAsync(redirectUri, null, null, keepAuthorization);
                }

                return response;
            }
            catch (HttpRequestException requestException)
            {
                throw new NetworkException("Cannot connect a server. Network connection is not available", requestException);
            }
            catch (WebException notModified) when ((notModified.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotModified)
            {
                // HttpWebRequest throws on a 304; the caller keeps its cached image on that answer.
                return (HttpWebResponse)notModified.Response;
            }
            catch (Exception ex)
            {
                // Any other error, including WebException for other error statuses and timeouts, is
                // logged and reported with the URI, file title, method and action, and the caller
                // gets null instead of an exception.
                _loggerService.Log($"Cannot download image from uri '{requestUri}'", LogLevel.Error);
                _loggerService.Log(ex, LogLevel.Error);
                var metada = new ExceptionMetadata();
                metada.AddUri(requestUri.ToString());
                metada.AddFileTitle(fileTitle);
                metada.AddRequestMethod(HttpMethod.Get);
                metada.AddAction("Downloading image");
                _telemetryService.Notify(ex, metada);
                return null;
            }
            finally
            {
                // Stops the stopwatch when an exception left it running; it was already stopped on
                // the success path.
                if (stopwatch.IsRunning)
                {
                    stopwatch.Stop();
                }
            }
        }

        public async Task<TResponse> UploadFileAsync<TResponse>(Uri requestUri, string filePath, string materialisedPath)
            where TResponse : class
        {
            try
            {
                var response = await UploadFileMethod(requestUri, filePath, materialisedPath);
                // Only a 401 triggers the refresh; other error statuses go straight to
                // ProcessResponse with their body.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The retry rebuilds the whole request, and the new call reads the token
                    // SessionRepository holds once RefreshTokenFunc has finished.
                    response = await TryRefreshToken(()=> UploadFileMethod(requestUri, filePath, materialisedPath));
                }

                // A null response here means the refresh failed, and the method returns null
                // without parsing.
                if (response != null)
                {
                    return ProcessResponse<TResponse>(response.Content);
                }
                return null;
            }
            catch (Exception ex)
            {
                _loggerService.Log($"Cannot upload file {filePath}", LogLevel.Info);
                _loggerService.Log(ex, LogLevel.Error);
                await _telemetryService.NotifyAsync(ex);
                // Unlike image downloads, upload failures are rethrown after logging and
                // telemetry.
                throw;
            }
        }

        private async Task<IRestResponse> UploadFileMethod(Uri requestUri, string filePath, string materialisedPath)
        {
            var method = Method.POST;
            // A new RestSharp client per upload, so the request gets none of the proxy or header
            // settings of GetWebRequest.
            var restClient = new RestSharp.RestClient(requestUri);
            restClient.UserAgent = $"Outlook plugin v{AssemblyHelper.GetCurrentAssemblyVersion()}";
            var request = new RestRequest("", method);

            // The token is read when the request is built, so every call, including the retry
            // after a refresh, uses the current session's token.
            request.AddHeader("Authorization", $"Bearer {SessionRepository.CurrentSession.AccessToken}");
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddFile("file", filePath);
            // Doubled braces are literal braces, so materialisedPath "/a/b" yields
            // {"materialisedPath":"/a/b"}.
            request.AddParameter("postProcessingInstructions", $"{{\"materialisedPath\":\"{materialisedPath}\"}}");
            LogRequestUri(method.ToString(), requestUri);
            _loggerService.Log($"Uploading file {filePath} to uri '{requestUri}'", LogLevel.Info);
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            var response = await restClient.ExecuteTaskAsync(request);
            stopwatch.Stop();
            LogStatusCode(response.StatusCode, requestUri, stopwatch);
            return response;
        }

        private async Task<TResponse> TryRefreshToken<TResponse>(Func<Task<TResponse>> task) where TResponse : class
        {
            // RefreshTokenFunc comes from the base class; a null result counts as a failed
            // refresh.
            var refreshTokenResponse = await RefreshTokenFunc.Invoke();

            if (refreshTokenResponse == null)
            {
                return null;
            }

            // The operation is retried exactly once, and a second 401 is returned to the caller as
            // it is.
            return await task.Invoke();
        }

        public void ResetSession(Session currentSession)
        {
            // Rebuilds the stored header from SessionRepository, and throws if there is no current
            // session.
            AuthorizationHeader = GetAuthorizationHeader(SessionRepository.CurrentSession.AccessToken);
        }
    }
}
