/*
 * JSON shape of an uploaded item as the service describes it: its preview URL, id, materialised
 * path, name, annotations, asset type, a folder flag, the creation time and a nested asset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Uploads
{
    [Serializable]
    [DataContract]
    public class UploadAssetModel
    {
        [JsonProperty("assetPreviewUrl")]
        public string AssetPreviewUrl { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("materialisedPath")]
        public string MaterialisedPath { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// A public field rather than a property; the JsonProperty attribute still maps it to the
        /// "annotations" key.
        /// </summary>
        [JsonProperty("annotations")]
        public List<AnnotationDataObject> AnnotationsList;
        /// <summary>
        /// Nullable, so a missing or null "type" key leaves it null.
        /// </summary>
        [JsonProperty("type")]
        public AssetType? Type { get; set; }
        [JsonProperty("isFolder")]
        public bool IsFolder { get; set; }
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("asset")] 
        public AssetModel Asset { get; set; }
    }
}
