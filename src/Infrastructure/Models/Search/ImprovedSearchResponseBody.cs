/*
 * Maps the body of a search reply: total result count, the result list, spelling suggestions and
 * facet counts per field, each bound by its JsonProperty key. FacetResults groups Buckets under a
 * field name; AlogrithmResult lists Algorithm entries and names the selected algorithm as a
 * string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [DataContract]
    public class ImprovedSearchResponseBody
    {
        [JsonProperty("resultCount")]
        public int ResultCount { get; set; }

        [JsonProperty("results")]
        public List<ImprovedSearchResult> Results { get; set; }

        [JsonProperty("spellResults")]
        public List<ImprovedSearchSpellResults> ImprovedSearchSpellResults { get; set; }

        [JsonProperty("facetResults")]
        public List<FacetResults> FacetResults { get; set; }
    }

    public class AlogrithmResult
    {
        [JsonProperty("algorithms")]
        public Algorithm[] Algorithms { get; set; }

        [JsonProperty("selectedAlgorithm")]
        public string SelectedAlgorithm { get; set; }
    }

    public class Algorithm
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class FacetResults
    {
        [JsonProperty("fieldName")]
        public string FieldName { get; set; }

        [JsonProperty("buckets")]
        public List<Buckets> Buckets { get; set; }
    }

    public class Buckets
    {
        /// <summary>
        /// Count arrives as a string, so callers must parse it before doing arithmetic; a JSON
        /// number is still accepted and stored as its text.
        /// </summary>
        [JsonProperty("count")]
        public string Count { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
