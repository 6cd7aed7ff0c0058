/*
 * Holds an asset view's href and id, each mapped by JsonProperty for Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class AssetViewModel
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
