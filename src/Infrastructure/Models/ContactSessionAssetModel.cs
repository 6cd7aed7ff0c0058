/*
 * Links an asset to an optional page number; Page is nullable so a missing page stays null rather
 * than 0.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class ContactSessionAssetModel
    {
        [JsonProperty("page")]
        public int? Page { get; set; }

        [JsonProperty("asset")]
        public AssetModel Asset { get; set; }
    }
}
