/*
 * Maps one entry of the search reply's results list. Metadata gives the id, asset type and source
 * name; SearchObject holds the asset details such as name, slug, variations with their URLs, tag
 * ids, icon, link and extension; snippet lists carry matched text per field. Nullable members keep
 * a missing value apart from false or a real date.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    public class ImprovedSearchMetadata
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Read from the objectType key, not from type.
        /// </summary>
        [JsonProperty("objectType")]
        public AssetType Type { get; set; }

        [JsonProperty("sourceName")]
        public string SourceName { get; set; }
    }

    public class ImprovedSearchResult
    {
        /// <summary>
        /// A public field rather than a property; Json.NET still reads and writes it through the
        /// JsonProperty attribute.
        /// </summary>
        [JsonProperty("metadata")]
        public ImprovedSearchMetadata Metadata;

        [JsonProperty("object")]
        public SearchObject SearchObject { get; set; }

        [JsonProperty("snippets")]
        public List<SnippetObject> SnippetObjects { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }

    public class SnippetObject
    {
        [JsonProperty("fieldName")]
        public string FieldName { get; set; }

        [JsonProperty("snippets")]
        public List<SnippetValue> Snippets { get; set; }
    }

    public class SnippetValue
    {
        [JsonProperty("snippet")]
        public string Snippet { get; set; }
    }

    public class SearchObject
    {
        /// <summary>
        /// Bound to the name key, so the JSON name lands in OriginalName.
        /// </summary>
        [JsonProperty("name")]
        public string OriginalName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public AssetType Type { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("variations")]
        public List<Variation> Variations { get; set; }

        [JsonProperty("isShareable")]
        public bool? IsShareable { get; set; }

        /// <summary>
        /// Only tag ids arrive here; matching them to Tag objects is left to the caller.
        /// </summary>
        [JsonProperty("tagIds")]
        public List<string> TagIds { get; set; }

        [JsonProperty("expiresAt")]
        public DateTime? ExpiresAt { get; set; }

        [JsonProperty("icon")]
        public IconModel Icon { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("extension")]
        public string Extension { get; set; }
    }

    public class Variation
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
