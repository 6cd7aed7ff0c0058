/*
 * Describes one search hit as the add-in holds it: names, id, asset type, preview links,
 * shareability, extract text, tags, folder breadcrumb and expiry. JsonProperty keys map the
 * camel-case JSON names; Breadcrumb has none, so its keys follow its member names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    public class SearchResult
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("originalName")]
        public string OriginalName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public AssetType Type { get; set; }

        [JsonProperty("previewUrls")]
        public List<string> PreviewUrls { get; set; }

        /// <summary>
        /// Nullable, so an absent or null value stays unknown instead of turning into false.
        /// </summary>
        [JsonProperty("isShareable")]
        public bool? IsShareable { get; set; }

        [JsonProperty("extract")]
        public string Extract { get; set; }

        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; }

        [JsonProperty("breadcrumb")]
        public Breadcrumb Breadcrumb { get; set; }

        /// <summary>
        /// Null means no expiry value was given.
        /// </summary>
        [JsonProperty("expiresAt")]
        public DateTime? ExpiresAt { get; set; }
    }

    public class Breadcrumb
    {
        public string FolderId { get; set; }
        public string FolderName { get; set; }
        public int FolderLevel { get; set; }
        public string RootNodeId { get; set; }
        public string ChannelId { get; set; }
        public string ChannelName { get; set; }
    }
}
