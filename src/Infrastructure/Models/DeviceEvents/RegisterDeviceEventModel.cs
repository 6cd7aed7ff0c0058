/*
 * JSON body describing one device event: context and action strings plus start and end times sent
 * as 64-bit integers.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents
{
    public class RegisterDeviceEventModel
    {
        [JsonProperty("context")]
        public string Context { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("startedAt")]
        public long StartedAt { get; set; }
        [JsonProperty("endedAt")]
        public long EndedAt { get; set; }
    }
}
