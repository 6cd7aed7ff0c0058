/*
 * Login choice read from JSON: its login URL, name and type as strings.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class LoginOptions
    {
        [JsonProperty("loginUrl")]
        public string LoginUrl { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
