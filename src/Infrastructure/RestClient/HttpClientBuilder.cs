/*
 * Builds HttpClient instances and web proxies from the user's proxy settings read through
 * EncryptionHelper.GetProxySettings. The settings give three modes: no proxy (Basic), the system
 * default proxy with the user's credentials, or a manual proxy URL with optional username and
 * password. CreateProxy is also used by DataRestClient for HttpWebRequest, so both request paths
 * share the same proxy rules. A failure while reading settings falls back to a client or proxy
 * with no configured proxy.
 */
using System;
using System.Net;
using System.Net.Http;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public class HttpClientBuilder
    {
        /// <summary>
        /// Defaults to a 40-second timeout.
        /// </summary>
        public static HttpClient CreateClient(int timeoutInMilliseconds = Consts.DefaultRestClientTimeout, bool logProxySettings = false)
        {
            try
            {
                var proxySettings = EncryptionHelper.GetProxySettings();

                // Only the three mode flags are logged, never the URL or credentials.
                if (logProxySettings)
                {
                    ViewModelLocator.LoggerService.Log($"Default proxy: {proxySettings.ProxyUseDefault}", Enums.LogLevel.Info);
                    ViewModelLocator.LoggerService.Log($"Manual proxy: {proxySettings.ProxyUseManual}", Enums.LogLevel.Info);
                    ViewModelLocator.LoggerService.Log($"No proxy: {proxySettings.NoProxy}", Enums.LogLevel.Info);
                }

                // The password is turned into a SecureString here, and an exception from that or
                // from reading settings lands in the catch below.
                return CreateHttpClient(proxySettings.ProxyUserName, proxySettings.ProxyPassword.ToSecureString(), timeoutInMilliseconds);
            }
            catch
            {
                // The fallback client has decompression only and ignores timeoutInMilliseconds,
                // keeping HttpClient's 100-second default.
                return new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
            }
        }

        public static HttpClient CreateHttpClient(string username, System.Security.SecureString password, int timeoutInMilliseconds)
        {
            // The settings are read again here and in GetConnectionType, so one CreateClient call
            // loads them three times.
            var proxy = CreateProxy();
            var connectionType = GetConnectionType();

            var clientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            // In Basic mode (no proxy) the handler uses no proxy at all, not even the system
            // default, so requests go direct as web requests do.
            if (connectionType == ConnectionType.Basic)
            {
                clientHandler.UseProxy = false;
                return new HttpClient(clientHandler)
                {
                    Timeout = TimeSpan.FromMilliseconds(timeoutInMilliseconds)
                };
            }

            // These are the manual proxy's credentials, so they go on that proxy, never on the
            // handler, which would offer them to the remote servers; supplying a username also
            // turns off automatic redirects.
            if (!string.IsNullOrEmpty(username) && connectionType == ConnectionType.Proxy && proxy != null)
            {
                proxy.Credentials = new NetworkCredential(username, password);
                clientHandler.AllowAutoRedirect = false;
            }

            clientHandler.Proxy = proxy;
            // A null proxy sets UseProxy false, so requests go directly instead of through the
            // system default proxy.
            clientHandler.UseProxy = proxy != null;

            return new HttpClient(clientHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(timeoutInMilliseconds)
            };
        }

        private static ConnectionType GetConnectionType()
        {
            // Basic is the result when neither proxy flag is set.
            var result = ConnectionType.Basic;
            var proxySettings = EncryptionHelper.GetProxySettings();

            if (proxySettings.ProxyUseManual || proxySettings.ProxyUseDefault)
            {
                // Manual wins over default here, so with both set the mode is Proxy.
                if (proxySettings.ProxyUseManual)
                {
                    result = ConnectionType.Proxy;
                }
                else if (proxySettings.ProxyUseDefault)
                {
                    result = ConnectionType.DefaultCredentials;
                }
            }
            return result;
        }

        public static IWebProxy CreateProxy()
        {
            IWebProxy proxy = null;

            var loggerService = ViewModelLocator.LoggerService;
            try
            {
                var proxySettings = EncryptionHelper.GetProxySettings();

                // Default is checked first here, so with both flags set this returns the system
                // default proxy, not the manual one.
                if (proxySettings.ProxyUseDefault)
                {
                    proxy = WebRequest.DefaultWebProxy;
                    // DefaultWebProxy is shared by the process, so setting its credentials affects
                    // every request using it.
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else if (proxySettings.ProxyUseManual) // check to use proxy server local property
                {
                    // The false argument means local addresses are not bypassed and also go
                    // through the proxy.
                    proxy = new WebProxy(proxySettings.ProxyUrl, false)
                    {
                        Credentials = string.IsNullOrEmpty(proxySettings.ProxyUserName)
                        ? CredentialCache.DefaultCredentials
                        : new NetworkCredential(proxySettings.ProxyUserName, proxySettings.ProxyPassword)
                    };
                }
            }
            catch (Exception exception)
            {
                // Exceptions are only logged; with neither flag set or on failure the method
                // returns null.
                loggerService.Log(exception, Enums.LogLevel.Error);
            }

            return proxy;
        }
    }
}
