/*
 * Holds only the thumbnail download link of the current template asset.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CurrentTemplateAsset
    {
        [JsonProperty("thumbnailDownloadLink")]
        public string ThumbnailDownloadLink { get; set; }
    }
}
