/*
 * JSON reference to a device, holding only the id and href keys.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents
{
    public class EventDevice
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
