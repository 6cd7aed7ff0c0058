/*
 * Branding theme read from JSON: accent colour, biography, id, default and master flags, a logo
 * download link, a title, and its channels as a collection of id and href references.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class ThemeModel
    {
        [JsonProperty("accentColor")]
        public string AccentColor { get; set; }
        [JsonProperty("biography")]
        public string Biography { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
        [JsonProperty("isMaster")]
        public bool IsMaster { get; set; }
        [JsonProperty("logoAssetDownloadLink")]
        public string LogoAssetDownloadLink { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("channels")]
        public CollectionResponse<IdHrefModel> Channels { get; set; }
    }
}
