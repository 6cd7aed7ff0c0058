/*
 * Search outcome for the view: item view models with the count and query of the main search and of
 * the alternative one.
 */
using Lannolia.OutlookDesktopAddIn.ViewModel;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class SearchResults
    {
        public List<ChannelNodeItemViewModel> ChannelNodeItemViewModels { get; set; }
        public int SearchedItemsCount { get; set; }
        public string SearchedQuery { get; set; }
        public int AlternativeItemsNumber { get; set; }
        public string AlternativeQuery { get; set; }
    }
}
