/*
 * Reply to an asset post: id, resource type, file type, name, preview link and shareable flag.
 * ResourceType and FileType are enums, so if the reply gives a text value that names no member,
 * reading fails. The class is also marked Serializable.
 */
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using System;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [Serializable]
    [DataContract]
    public class AssetPostResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("resourceType")]
        public ResourceType ResourceType { get; set; }

        [JsonProperty("filetype")]
        public AssetType FileType { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("previewDownloadLink")]
        public string PreviewDownloadLink { get; set; }
        [JsonProperty("isShareable")]
        public bool IsShareable { get; set; }
    }
}
