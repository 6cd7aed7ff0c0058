/*
 * Upload ticket read from JSON: its id, a status mapped onto TicketStatusEnum, a reference to the
 * asset as id and href, and a materialised path string.
 */
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class TicketModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("status")]
        public TicketStatusEnum Status { get; set; }
        [JsonProperty("asset")]
        public IdHrefModel Asset { get; set; }
        [JsonProperty("materialisedPath")]
        public string MaterialisedPath { get; set; }
    }
}
