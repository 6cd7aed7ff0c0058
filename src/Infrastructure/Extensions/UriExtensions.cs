/*
 * Builds and rewrites URIs. It joins path segments, replaces query strings, adds limit and offset
 * paging parameters, masks client_id and code values, and composes the experience channel picker
 * address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class UriExtensions
    {
        public static Uri Append(this Uri uri, params string[] paths)
        {
            // Each step trims the slashes at the join so exactly one slash separates the parts,
            // e.g. ".../api/" plus "/v3" gives ".../api/v3".
            return new Uri(paths.Aggregate(uri?.AbsoluteUri, (current, path) => $"{current?.TrimEnd('/')}/{path?.TrimStart('/')}"));
        }

        public static Uri AppendQuery(this Uri uri, List<string> query)
        {
            return AppendQuery(uri, query.ToArray());
        }

        public static Uri AppendQuery(this Uri uri, params string[] query)
        {
            // Setting UriBuilder.Query replaces any existing query instead of extending it; the
            // parts are joined with "&".
            return new UriBuilder(uri) { Query = string.Join("&", query) }.Uri;
        }

        public static Uri AppendPagingQuery(this Uri uri, PagingParam pagingParam)
        {
            var queryValues = new List<string>();

            // Because AppendQuery replaces the query, the existing query is carried over first,
            // without its "?".
            if (uri.Query.IsNotNullOrEmpty())
            {
                queryValues.Add(uri.Query.TrimStart('?'));
            }

            // Unlimited mode adds offset only when items are skipped, and uses ItemsLimit as the
            // limit or "unlimited" when it is zero or less.
            if (pagingParam.IsUnlimitedPaging)
            {
                if (pagingParam.SkipItemsCount > 0)
                {
                    queryValues.Add($"offset={pagingParam.SkipItemsCount}");
                }

                var limitParam = pagingParam.ItemsLimit > 0 ? pagingParam.ItemsLimit.ToString() : "unlimited";
                queryValues.Add($"limit={limitParam}");

                return uri.AppendQuery(queryValues.ToArray());
            }

            // Page mode sets offset to PageNumber times PageSize, e.g. page 2 with size 25 gives
            // limit=25&offset=50, and page 0 gives offset 0.
            queryValues.AddRange(new List<string>
            {
                $"limit={pagingParam.PageSize}",
                $"offset={pagingParam.PageNumber * pagingParam.PageSize}"
            });

            return uri.AppendQuery(queryValues.ToArray());
        }

        public static Uri AppendQuery(this Uri uri, string query)
        {
            return new UriBuilder(uri) { Query = query }.Uri;
        }

        public static string MaskSensitiveInfo(this Uri uri)
        {
            // A null uri gives an empty string, and a uri without a query is returned unchanged.
            if (uri == null) return string.Empty;

            var uriQuery = uri.Query.TrimStart('?');

            if (string.IsNullOrEmpty(uriQuery)) return uri.ToString();

            var queryParams = uriQuery.Split('&').ToList();

            var clientIdParam = queryParams.FirstOrDefault(x => x.StartsWith("client_id="));

            var authCodeParam = queryParams.FirstOrDefault(x => x.StartsWith("code="));

            var resultUri = uri.ToString();

            if (!string.IsNullOrEmpty(clientIdParam))
            {
                // The client_id parameter is searched for in decoded form inside ToString output,
                // and its value is cut to its first three characters plus "masked_token", e.g.
                // client_id=abcdef becomes client_id=abcmasked_token.
                var tokenDecoded = HttpUtility.UrlDecode(clientIdParam);

                resultUri = resultUri.Replace(tokenDecoded, $"client_id={SubstringUrlEncodedToken(tokenDecoded)}masked_token");
            }

            if (!string.IsNullOrEmpty(authCodeParam))
            {
                // The code parameter is matched as it appears in the query and keeps its first
                // three characters followed by "masked_code".
                resultUri = resultUri.Replace(authCodeParam, $"code={SubstringUrlEncodedToken(authCodeParam)}masked_code");
            }

            return resultUri;
        }

        public static Uri BuildExperienceChannelUri(this string channelUrl, string organizationUrl, string channelId)
        {
            var channelBaseUri = new Uri(channelUrl ?? "");

            // The template config address is URL-encoded as a single value so that its own slashes
            // and separators stay inside the configUrl parameter.
            var configUrl = $"configUrl={WebUtility.UrlEncode($"{organizationUrl}/api/v3/templatechannelconfig/{channelId}")}";

            var queryParams = new List<string> {configUrl, "mode=picker", "app=outlook"};

            return channelBaseUri.AppendQuery(queryParams);
        }

        private static string SubstringUrlEncodedToken(string token)
        {
            try
            {
                // Takes the text after the first "="; a value of three or fewer characters gives
                // an empty prefix, and a missing "=" throws and is caught, which also gives an
                // empty string.
                var encodedClientIdValue = token.Split('=')[1];
                return encodedClientIdValue.Length > 3 ? encodedClientIdValue.Substring(0, 3) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
