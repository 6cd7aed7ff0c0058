/*
 * Describes one release: version, description, summary, timestamp and URL.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class OutlookVersionModel
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// A missing dateTime leaves DateTime.MinValue, since the property is not nullable.
        /// </summary>
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
