/*
 * Pairs the main search results with an alternative result set, each a count, items and query.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class SearchResponse<T>
    {
        [JsonProperty("results")]
        public CollectionSearchResponse<T> Results { get; set; }

        [JsonProperty("alternativeResults")]
        public CollectionSearchResponse<T> AlternativeResults { get; set; }
    }
}
