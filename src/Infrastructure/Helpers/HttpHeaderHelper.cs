/*
 * Builds HTTP header values: a Basic authorization token and a Link header that points at a
 * showcase's theme.
 */
using System;
using System.Text;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class HttpHeaderHelper
    {
        public static string GetBasicAuthorizationToken(string login, string password)
        {
            // Joins login and password with a colon and Base64-encodes the UTF-8 bytes, e.g. "a"
            // and "b" give "a:b" and then "YTpi".
            string credentials = login + ":" + password;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
        }

        public static string GetLinkHeaderForShowcaseRequest(ShowcaseModel showcaseModel)
        {
            var links = new StringBuilder();
            // A ThemeId of 42 gives <42>;rel="CatalogSetting".
            links.Append("<" + showcaseModel.ThemeId + ">;rel=\"CatalogSetting\"");

            return links.ToString();
        }
    }
}
