/*
 * Holds the JSON reply the service sends after a device event is registered, read by Json.NET
 * through the JsonProperty key on each property. The user and device parts map to nested typed
 * models, while location, page, extra, channel and asset stay untyped.
 */
using System;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.DeviceEvents
{
    public class RegisterDeviceEventResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("resourcetype")]
        public string Resourcetype { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("context")]
        public string Context { get; set; }
        /// <summary>
        /// Non-nullable, so a reply without startedAt or endedAt leaves DateTime.MinValue here.
        /// </summary>
        [JsonProperty("startedAt")]
        public DateTime StartedAt { get; set; }
        [JsonProperty("endedAt")]
        public DateTime EndedAt { get; set; }
        /// <summary>
        /// Typed as object, so whatever Json.NET builds for this value is kept without any check on
        /// its shape.
        /// </summary>
        [JsonProperty("longitude")]
        public object Longitude { get; set; }
        [JsonProperty("latitude")]
        public object Latitude { get; set; }
        [JsonProperty("page")]
        public object Page { get; set; }
        [JsonProperty("extra")]
        public object Extra { get; set; }
        [JsonProperty("channel")]
        public object Channel { get; set; }
        [JsonProperty("user")]
        public DeviceUser User { get; set; }
        [JsonProperty("asset")]
        public object Asset { get; set; }
        [JsonProperty("device")]
        public EventDevice Device { get; set; }
    }
}
