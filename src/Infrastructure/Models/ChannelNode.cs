/*
 * One channel tree node as read from JSON: label, id, type, optional asset, icon, channel and
 * parent references, level, left and right values, and URL.
 */
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class ChannelNode
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public ChannelNodeType Type { get; set; }

        [JsonProperty("asset")]
        public AssetModel Asset { get; set; }

        [JsonProperty("icon")]
        public IconModel Icon { get; set; }

        [JsonProperty("channel")]
        public IdHrefModel Channel { get; set; }

        [JsonProperty("parentNode")]
        public IdHrefModel ParentNode { get; set; }

        [JsonProperty("level")]
        public int Level { get; set; }

        /// <summary>
        /// Left and Right are nullable, so a missing value stays null, while a missing level reads
        /// as 0.
        /// </summary>
        [JsonProperty("left")]
        public int? Left { get; set; }

        [JsonProperty("right")]
        public int? Right { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
