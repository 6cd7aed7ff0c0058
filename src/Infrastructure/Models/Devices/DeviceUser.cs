/*
 * JSON reference to a user, holding only the id and href keys.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices
{
    public class DeviceUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
