/*
 * Body of an autocomplete search request: the query text under q, a result limit, highlight
 * settings and restrictions per data source.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class ImprovedSearchAutocompleteRequest
    {
        [JsonProperty("q")]
        public string Query { get; set; }
        public int Limit { get; set; }
        public List<DataSourceRestriction> DataSourceRestrictions { get; set; }
        public Search.HighlightOption HighlightOption { get; set; }
    }

    /// <summary>
    /// Limits suggestions from one named source by a list of filter options.
    /// </summary>
    public class DataSourceRestriction
    {
        public string SourceName { get; set; }
        public List<Search.FilterOption> FilterOptions { get; set; }
    }
}
