/*
 * Maps one JSON entry of a collection: its id, name, asset type, the asset itself, a page, a
 * preview URL and its annotations. Type deserialises into the AssetType enum, and Page is
 * nullable, so JSON without a page leaves it null rather than zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections
{
    public class CollectionItemDataObject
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
        public IList<AnnotationDataObject> Annotations { get; set; }
    }
}
