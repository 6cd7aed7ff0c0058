/*
 * JSON request body that registers a device: the app name, OS, device type and model, and the app
 * version, distribution type and revision. Every field is sent as a string.
 */
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Devices
{
    public class RegisterDeviceModel
    {
        [JsonProperty("app")]
        public string App { get; set; }
        /// <summary>
        /// The C# name differs from the wire key, which is "os".
        /// </summary>
        [JsonProperty("os")]
        public string OperationSystem { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("model")]
        public string Model { get; set; }
        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }
        [JsonProperty("appDistributionType")]
        public string AppDistributionType { get; set; }
        [JsonProperty("appRevision")]
        public string AppRevision { get; set; }
    }
}
