/*
 * Holds a link's URL and display title as settable strings.
 */
using Lannolia.OutlookDesktopAddIn.Services.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class LannoliaLink
    {
        public string Url { get; set; }

        public string Title { get; set; }
    }
}
