/*
 * Wraps the CRM part of the REST API: each public call builds a URI under the crm/ and v1
 * segments, sends it through the shared data client and returns the unwrapped Response, or null
 * when there is none. Token refresh is wired into that client as a callback. A refresh re-reads
 * the environment, posts a refresh_token grant and stores the new token pair in the current
 * session. It then saves the session and resets the data client. Refreshes are serialized through
 * a shared semaphore, and any failure comes back as a null session rather than an exception.
 */
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class CrmService : BaseApiService, ICrmService
    {
        private const string ApiVersion1 = "v1";
        private AuthRestClient _authorizationRestClient;
        private ILoggerService _loggerService;
        private IEnvironmentService _environmentService;
        private ITelemetryService _telemetryService;

        /// <summary>
        /// The getter tolerates a missing session, but the setter needs
        /// SessionRepository.CurrentSession to be non-null.
        /// </summary>
        public string Organization
        {
            get => SessionRepository.CurrentSession?.Organization;
            set => SessionRepository.CurrentSession.Organization = value;
        }

        private Uri UriApiCrm
        {
            get => UriApi.Append("crm/");
        }

        private Uri UriVer1 => UriApiCrm.Append(ApiVersion1);

        public CrmService(ISessionRepository sessionRepository, ILoggerService loggerService, ITelemetryService telemetryService,
            IEnvironmentService environmentService) : base(sessionRepository)
        {
            // The environment is read first because its client id and secret are handed to the
            // AuthRestClient below; with no environment both are passed as null.
            CurrentEnvironment = environmentService.GetLannoliaEnvironment();

            _authorizationRestClient = new AuthRestClient(CurrentEnvironment?.ClientId, CurrentEnvironment?.ClientSecret, loggerService, telemetryService);
            _loggerService = loggerService;
            _environmentService = environmentService;
            _telemetryService = telemetryService;

            _restClient = new DataRestClient(loggerService, telemetryService);
            // Lets the data client call RefreshTokenAsync when it needs a new token.
            _restClient.RefreshTokenFunc = RefreshTokenAsync;
        }

        /// <summary>
        /// Re-selects the environment for the current Organization and caches it, so later token
        /// requests use that organization's client credentials.
        /// </summary>
        public void SetEnvironment()
        {
            _environmentService.SetLannoliaEnvironment(this.Organization);
            CurrentEnvironment = _environmentService.GetLannoliaEnvironment();
        }

        /// <summary>
        /// Both tokens are required. The session is updated and saved, and only then is the data
        /// client reset, so its later requests carry the new tokens. A missing token throws
        /// InvalidOperationException and leaves the session untouched.
        /// </summary>
        private void ProcessLoginResponse(LoginResponse loginResponse)
        {
            if (loginResponse.AccessToken != null && loginResponse.RefreshToken != null)
            {
                SessionRepository.CurrentSession.AccessToken = loginResponse.AccessToken;
                SessionRepository.CurrentSession.RefreshToken = loginResponse.RefreshToken;

                _sessionRepository.SaveSession(SessionRepository.CurrentSession);
                _restClient.ResetSession(SessionRepository.CurrentSession);
            }
            else
            {
                throw new System.InvalidOperationException("Access token or Refresh token are not defined or incorrect. Relogin required.");
            }
        }

        public async Task<Session> RefreshTokenAsync()
        {
            // The finally block releases the semaphore on every path, including each early null
            // return.
            try
            {
                await SemaphoreHelper.RefreshTokenSemaphore.WaitAsync();

                // The environment is refreshed inside the semaphore, so the client_id and
                // client_secret in the form body come from the organization current at refresh
                // time.
                SetEnvironment();

                Uri tokenEndpoint = UriVer3.Append("oauth2/token");
                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "client_id", CurrentEnvironment.ClientId },
                    { "client_secret", CurrentEnvironment.ClientSecret },
                    { "refresh_token", SessionRepository.CurrentSession.RefreshToken }
                });

                var restParams = new RestClientParams() { Content = content, RequestUri = tokenEndpoint };

                try
                {
                    LoginResponse loginResponse = await _authorizationRestClient.PostAsync<LoginResponse>(restParams);

                    // Rejects a null or half-filled response before ProcessLoginResponse, so its
                    // exception path is not reached from here.
                    if (loginResponse?.AccessToken == null || loginResponse.RefreshToken == null)
                    {
                        _loggerService.Log($"Invalid response from server. Cannot relogin", LogLevel.Error);
                        return null;
                    }

                    ProcessLoginResponse(loginResponse);
                    return SessionRepository.CurrentSession;
                }
                catch (System.InvalidOperationException)
                {
                    _loggerService.Log($"Cannot relogin with refreshToken, proceeding to log out", LogLevel.Error);
                    return null;
                }
                catch (Exception ex)
                {
                    _loggerService.Log(ex, LogLevel.Error);
                    _loggerService.Log($"Cannot relogin with refreshToken, proceeding to log out", LogLevel.Error);
                    return null;
                }
            }
            finally
            {
                SemaphoreHelper.RefreshTokenSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns null both when the request yields no response and when the instance list is
        /// empty.
        /// </summary>
        public async Task<CrmInstance> GetFirstInstance()
        {
            List<CrmInstance> instances = await GetInstances();

            return instances?.FirstOrDefault();
        }

        public async Task<List<CrmEntity>> SearchBySearchTextAsync(string searchText, string type)
        {
            return await Search(searchText, type);
        }

        public async Task<List<CrmEntity>> SearchByEmailsAsync(string emails)
        {
            return await SearchByEmails(emails);
        }
        public async Task<CrmSuggestionsResponse<CrmSuggestion>> GetSuggestionsBasedOnCrmObjects(List<CrmCheckedModel> selectedContacts)
        {
            return await GetSuggestions(selectedContacts);
        }

        public async Task CreateCrmTask(CrmTaskRequest crmTaskRequest)
        {
            await CreateTask(crmTaskRequest);
        }

        public async Task<Authentication> GetStatus()
        {
            Uri uri = UriVer1.Append("auth/status");

            var response = await _restClient.GetAsync<Authentication>(uri);

            return response?.Response;
        }

        private async Task<List<CrmInstance>> GetInstances()
        {
            // Asks the server to expand authentication and ruleset data into each returned
            // instance.
            List<string> queryParams = new List<string>()
            {
                "expand=authentication,ruleset"
            };

            Uri uriWithQuery = UriVer1.Append("instances").AppendQuery(queryParams.ToArray());

            var crmInstances = await _restClient.GetAsync<CollectionResponse<CrmInstance>>(uriWithQuery);

            return crmInstances?.Response?.Items;
        }

        private async Task<List<CrmEntity>> Search(string searchText, string type)
        {
            // Only the search text is URL-encoded, and both parameters travel as one query item.
            // For "ann smith" and type "contact" the item is q=ann+smith&type=contact.
            List<string> queryParams = new List<string>()
            {
                { $"q={WebUtility.UrlEncode(searchText)}&type={type}" },
            };

            Uri uriWithQuery = UriVer1.Append("search").AppendQuery(queryParams.ToArray());

            var searchResult = await _restClient.GetAsync<CollectionResponse<CrmEntity>>(uriWithQuery);

            return searchResult?.Response?.Items;
        }

        private async Task<List<CrmEntity>> SearchByEmails(string emails)
        {
            // The emails string is inserted as given, without encoding.
            List<string> queryParams = new List<string>()
            {
                { $"email={emails}" },
            };

            Uri uriWithQuery = UriVer1.Append("search/recipients").AppendQuery(queryParams.ToArray());

            var searchResult = await _restClient.GetAsync<CollectionResponse<CrmEntity>>(uriWithQuery);

            // ToList returns a new list rather than the deserialized one.
            return searchResult?.Response?.Items.ToList();
        }

        private async Task<CrmSuggestionsResponse<CrmSuggestion>> GetSuggestions(List<CrmCheckedModel> crmCheckedModels)
        {
            // Each checked entity becomes lowercase type, a colon and its id, joined by commas. A
            // Contact with id 42 and an Account with id 7 give recipient=contact:42,account:7.
            List<string> queryParams = new List<string>()
            {
                "recipient=" + string.Join(",", crmCheckedModels.Select(i => i.Entity.Type.ToString().ToLower() + ":" + i.Entity.Id)),
            };

            Uri uriWithQuery = UriVer1.Append("suggestions").AppendQuery(queryParams.ToArray());

            var searchResult = await _restClient.GetAsync<CrmSuggestionsResponse<CrmSuggestion>>(uriWithQuery);

            return searchResult?.Response;
        }

        private async Task CreateTask(CrmTaskRequest crmTaskRequest)
        {
            Uri uri = UriVer1.Append("tasks");

            // The request is sent as UTF-8 JSON, and the deserialized response is discarded.
            var content = new StringContent(JsonConvert.SerializeObject(crmTaskRequest), Encoding.UTF8, "application/json");

            await _restClient.PostAsync<CrmTaskRequest>(uri, content);
        }
    }
}
