/*
 * Reads only the id of a contact reply into a string.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class ContactResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
