/*
 * JSON reply to a device registration. It echoes the registered device fields and adds the
 * service's identifiers, timestamps and the owning user.
 */
using System;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices
{
    public class RegisterDeviceResponse
    {
        /// <summary>
        /// Filled from the "id" key; the property is named DeviceId on the C# side only.
        /// </summary>
        [JsonProperty("id")]
        public string DeviceId { get; set; }
        [JsonProperty("resourcetype")]
        public string Resourcetype { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("os")]
        public string Os { get; set; }
        [JsonProperty("model")]
        public string Model { get; set; }
        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }
        [JsonProperty("appRevision")]
        public string AppRevision { get; set; }
        [JsonProperty("appDistributionType")]
        public string AppDistributionType { get; set; }
        /// <summary>
        /// Typed as object, so any JSON value under this key is kept untyped, including null.
        /// </summary>
        [JsonProperty("appPushNotificationId")]
        public object AppPushNotificationId { get; set; }
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// A nested reference holding only the user's id and href.
        /// </summary>
        [JsonProperty("user")]
        public DeviceUser User { get; set; }
    }
}
