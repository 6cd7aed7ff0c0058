/*
 * REST client authenticating with HTTP Basic built from a client id and secret, as used for token
 * requests. Both header members return that same credential pair.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public class AuthRestClient : LannoliaRestClient
    {
        private readonly string _clientId;
        private readonly string _clientSecret;

        public AuthRestClient(string clientId, string clientSecret, ILoggerService loggerService, ITelemetryService telemetryService) : base(loggerService, telemetryService)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;

            AuthorizationHeader = GetAuthorizationHeader(_clientId, _clientSecret);
        }

        private AuthenticationHeaderValue GetAuthorizationHeader(string clientId, string clientSecret)
        {
            // Encoding of the id and secret is left to
            // HttpHeaderHelper.GetBasicAuthorizationToken.
            return new AuthenticationHeaderValue("Basic", HttpHeaderHelper.GetBasicAuthorizationToken(clientId, clientSecret));
        }
        /// <summary>
        /// A new header object is built on every read, but the credentials are fixed at
        /// construction.
        /// </summary>
        public override AuthenticationHeaderValue CurrentAuthHeader => GetAuthorizationHeader(_clientId, _clientSecret);
    }
}
