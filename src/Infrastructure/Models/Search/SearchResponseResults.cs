/*
 * Collects the items to show together with the query that was run and its hit count, plus an
 * alternative query and its hit count.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    public class SearchResponseResults
    {
        public List<SearchResult> Items { get; set; }

        public int SearchedItemsNumber { get; set; }

        public string SearchedQuery { get; set; }

        public int AlternativeItemsNumber { get; set; }

        public string AlternativeQuery { get; set; }
    }
}
