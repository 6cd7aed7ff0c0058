/*
 * Reads a single id field from JSON into a string property.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class IdModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
