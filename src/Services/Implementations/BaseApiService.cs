/*
 * Holds what the API services share: the session repository, a REST client field, and the
 * organisation's server addresses, which are derived from the settings and the current session.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class BaseApiService
    {
        protected readonly ISessionRepository _sessionRepository;
        protected IDataRestClient _restClient;
        protected const string ApiVersion3 = "v3";
        private const string ApiVersion2 = "v2";

        public BaseApiService(ISessionRepository sessionRepository)
        {
            _sessionRepository = sessionRepository;
        }
        public string ClientId => CurrentEnvironment.ClientId;
        protected Uri Uri => new Uri(string.IsNullOrEmpty(Properties.Settings.Default.ServerUrl)
            ? "https://" + SessionRepository.CurrentSession.Organization + ".portal.example/"
            : Properties.Settings.Default.ServerUrl.TrimEnd('/') + "/" + SessionRepository.CurrentSession.Organization + "/");
        protected Uri UriApi => Uri.Append("api/");
        protected Uri UriVer3 => UriApi.Append(ApiVersion3);
        protected Uri UriVer2 => UriApi.Append(ApiVersion2);
        /// <summary>
        /// ClientId and RedirectUri read through this property, so it must be set before either is
        /// used.
        /// </summary>
        protected LannoliaEnvironment CurrentEnvironment { get; set; }
        /// <summary>
        /// A null algorithm in the session comes back as an empty string.
        /// </summary>
        protected string SearchAlgorithm => SessionRepository.CurrentSession.SearchAlgorithm ?? "";
        public string RedirectUri => CurrentEnvironment.RedirectUri;
    }
}
