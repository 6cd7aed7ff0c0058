/*
 * Forms the JSON body of a search call: query text, paging window, per-source restrictions with
 * their filters, highlight tags and the facet fields to count. Each member is written under the
 * short key in its JsonProperty attribute, and the nested lists carry one entry per source or
 * facet.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [Serializable]
    public class ImprovedSearchRequest
    {
        [JsonProperty(PropertyName = "q")]
        public string Query { get; set; }

        /// <summary>
        /// Unsigned, so neither offset nor limit can be negative; both are zero when not set.
        /// </summary>
        [JsonProperty(PropertyName = "offset")]
        public uint Offset { get; set; }

        [JsonProperty(PropertyName = "limit")]
        public uint Limit { get; set; }

        [JsonProperty(PropertyName = "dataSourceRestrictions")]
        public List<DataSourceRestrictions> DataSourceRestrictions { get; set; }

        [JsonProperty(PropertyName = "highlightOption")]
        public HighlightOption HighlightOption { get; set; }

        [JsonProperty(PropertyName = "facetOptions")]
        public List<FacetOptions> FacetOptions { get; set; }
    }

    public class FacetOptions
    {
        [JsonProperty(PropertyName = "fieldName")]
        public string FieldName { get; set; }
        
        /// <summary>
        /// Number of buckets requested for this field; zero if not set.
        /// </summary>
        [JsonProperty(PropertyName = "numFacetBuckets")]
        public int NumFacetBuckets { get; set; }
    }

    public class DataSourceRestrictions
    {
        [JsonProperty(PropertyName = "sourceName")]
        public string SourceName { get; set; }

        [JsonProperty(PropertyName = "filterOptions")]
        public List<FilterOption> FilterOptions { get; set; }
    }

    public class FilterOption
    {
        [JsonProperty(PropertyName = "objectType")]
        public string ObjectType { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Json.NET writes it under the member name Filter.
        /// </summary>
        public RequestFilter Filter { get; set; }
    }

    public class HighlightOption
    {
        [JsonProperty(PropertyName = "postTag")]
        public string PostTag { get; set; }

        [JsonProperty(PropertyName = "preTag")]
        public string PreTag { get; set; }
    }
}
