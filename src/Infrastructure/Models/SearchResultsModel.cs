/*
 * Holds channel node models, facets, and the count and query of the main and alternative searches.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class SearchResultsModel
    {
        public SearchResultsModel()
        {
            // ChannelNodes starts empty so callers can add at once; FacetResults stays null until
            // set.
            ChannelNodes = new List<ChannelNodeModel>();
        }

        public List<ChannelNodeModel> ChannelNodes { get; set; }
        public Dictionary<string, string> FacetResults { get; set; }
        public int SearchedItemsCount { get; set; }
        public string SearchedQuery { get; set; }
        public int AlternativeResultsCount { get; set; }
        public string AlternativeQuery { get; set; }
    }
}
