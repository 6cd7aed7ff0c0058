/*
 * CRM suggestion with contact ID, type, ID and name read from JSON.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CrmSuggestion
    {
        private string _type;
        [JsonProperty("contactId")]
        public string ContactId { get; set; }
        [JsonProperty("type")]
        public string Type { get => _type?.ToLower(); set => _type = value; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
