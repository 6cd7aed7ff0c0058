/*
 * Asset data read from the service, with identity defined by Id alone. Because the class is a
 * DataContract, Newtonsoft.Json maps only the JsonProperty members. Description, RangeStart and
 * RangeEnd are therefore never read from or written to JSON and are left for the app to fill.
 */
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class AssetModel
    {
        [JsonProperty("previewDownloadLink")]
        public string PreviewDownloadLink { get; set; }
        [JsonProperty("filetype")]
        public AssetType FileType { get; set; }
        [JsonProperty("extension")]
        public string Extension { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("downloadLink")]
        public string DownloadLink { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("appLink")]
        public string AppLink { get; set; }
        [JsonProperty("isPersonal")]
        public bool IsPersonal { get; set; }
        [JsonProperty("assetView")]
        public AssetViewModel AssetView { get; set; }
        [JsonProperty("slug")]
        public string Slug { get; set; }
        [JsonProperty("isShareable")]
        public bool IsShareable { get; set; }
        [JsonProperty("expiresAt")]
        public DateTime? ExpiresAt { get; set; }
        [JsonProperty("lockedPages")]
        public List<string> LockedPages { get; set; }

        public string Description { get; set; }
        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }

        /// <summary>
        /// Hash follows Id so that equal assets hash alike; a null Id hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Id?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Two assets with the same Id are equal whatever their other fields, so sets and Distinct
        /// keep one; two null Ids also count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AssetModel asset && Id == asset.Id;
        }
    }
}
