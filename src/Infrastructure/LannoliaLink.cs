/*
 * Holds a link's URL and display title as settable strings.
 */

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class LannoliaLink
    {
        public string Url { get; set; }

        public string Title { get; set; }
    }
}
