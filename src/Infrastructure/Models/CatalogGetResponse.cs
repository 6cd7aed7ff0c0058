/*
 * Catalog reply with id, href and its assets as a counted collection of AssetModel.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CatalogGetResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
        [JsonProperty("assets")]
        public CollectionResponse<AssetModel> Assets { get; set; }
    }
}
