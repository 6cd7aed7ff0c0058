/*
 * JSON-mapped shapes for collection data: one item with its asset and annotations, a
 * count-and-href reference to a collection's items, and a collection summary. CollectionItemModel
 * also carries local-only fields marked JsonIgnore, which IsShareable reads when it decides
 * whether an item may be shared.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections
{
    public class CollectionItemModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public AssetType Type { get; set; }
        [JsonProperty("asset")]
        public AssetModel Asset { get; set; }
        [JsonProperty("page")]
        public int? Page { get; set; }
        [JsonProperty("assetPreviewUrl")]
        public string AssetPreviewUrl { get; set; }
        [JsonProperty("annotations")]
        public List<AnnotationModel> Annotations { get; set; }

        /// <summary>
        /// Not read from or written to JSON; starts as an empty list, so callers can add to it
        /// without a null check.
        /// </summary>
        [JsonIgnore]
        public List<CollectionItemModel> Pages { get; set; } = new List<CollectionItemModel>();

        /// <summary>
        /// Local-only flag set by callers; when true, IsShareable returns false whatever the asset
        /// allows.
        /// </summary>
        [JsonIgnore]
        public bool IsNotShareableLockedPage { get; set; }
        /// <summary>
        /// Local-only position, never serialized.
        /// </summary>
        [JsonIgnore]
        public int Index { get; set; }
        
        /// <summary>
        /// Returns true only when the item has an asset, that asset allows sharing, the item is not
        /// flagged as a locked page, and the asset has not expired.
        /// </summary>
        public bool IsShareable()
        {
            // A missing asset means the item can't be shared, and returning here keeps
            // Asset.ExpiresAt from being read on null.
            if (Asset == null)
            {
                return false;
            }
            // No expiry date counts as never expiring. Otherwise it is compared with local
            // DateTime.Now: an expiry one hour ago gives false, one tomorrow gives true.
            var isNotExpired = Asset.ExpiresAt == null || Asset.ExpiresAt > DateTime.Now;
            return Asset != null && Asset.IsShareable && !IsNotShareableLockedPage && isNotExpired;
        }
    }

    /// <summary>
    /// Points to a collection's items by count and href instead of embedding them.
    /// </summary>
    public class CollectionItemsModel
    {
        [JsonProperty("count")]
        public int Count { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
    }

    /// <summary>
    /// Collection header returned by the service, with version counters, timestamps, a count of
    /// shareable items and a link to the item list.
    /// </summary>
    public class CollectionItemsResponseModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("resourcetype")]
        public string Resourcetype { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("version")]
        public int Version { get; set; }
        [JsonProperty("itemsVersion")]
        public int ItemsVersion { get; set; }
        [JsonProperty("itemsUpdatedAt")]
        public DateTime ItemsUpdatedAt { get; set; }
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }
        [JsonProperty("shareableItemsCount")]
        public int ShareableItemsCount { get; set; }
        [JsonProperty("collectionItems")]
        public CollectionItemsModel CollectionItems { get; set; }
    }
}
