/*
 * Bundles the OAuth client id, client secret and redirect URI with the URL of the add-in version
 * list, for one of three fixed environments. Instances come only from the three static factories,
 * and their values cannot change after construction.
 */
using Lannolia.OutlookDesktopAddIn;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class LannoliaEnvironment
    {
        private const string ClientIdStaging = "STAGING_CLIENT_ID_PLACEHOLDER";
        private const string ClientSecretStaging = "STAGING_CLIENT_SECRET_PLACEHOLDER";
        private const string RedirectUriStaging = "https://extension-id-placeholder.chromiumapp.org/";

        private const string ClientIdProduction = "PRODUCTION_CLIENT_ID_PLACEHOLDER";
        private const string ClientSecretProduction = "PRODUCTION_CLIENT_SECRET_PLACEHOLDER";
        private const string RedirectUriProduction = "https://redirect.example";

        private const string PluginVersionsLinkProduction = "https://releases.example/outlook-desktop-plugin/versions.json";
        private const string PluginVersionsLinkPreProduction = "https://releases.example/outlook-desktop-plugin/pre-production/versions.json";

        private LannoliaEnvironment(
            string clientId,
            string clientSecret,
            string redirectUri,
            string pluginVersionsLink)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            RedirectUri = redirectUri;
            PluginVersionsLink = string.IsNullOrEmpty(Properties.Settings.Default.ServerUrl)
                ? pluginVersionsLink
                : pluginVersionsLink.Replace("https://releases.example/", Properties.Settings.Default.ServerUrl.TrimEnd('/') + "/");
        }

        public string ClientId { get; }

        public string ClientSecret { get; }

        public string RedirectUri { get; }

        public string PluginVersionsLink { get; }

        public static LannoliaEnvironment GetProdEnvironment()
        {
            return new LannoliaEnvironment(ClientIdProduction, ClientSecretProduction, RedirectUriProduction, PluginVersionsLinkProduction);
        }

        /// <summary>
        /// Uses the production client id, secret and redirect URI, and differs from production only
        /// in reading the pre-production version list.
        /// </summary>
        public static LannoliaEnvironment GetPreProdEnvironment()
        {
            return new LannoliaEnvironment(ClientIdProduction, ClientSecretProduction, RedirectUriProduction, PluginVersionsLinkPreProduction);
        }

        public static LannoliaEnvironment GetStagingEnvironment()
        {
            // Staging has its own client credentials and redirect URI but shares the
            // pre-production version list.
            return new LannoliaEnvironment(ClientIdStaging, ClientSecretStaging, RedirectUriStaging, PluginVersionsLinkPreProduction);
        }
    }
}
