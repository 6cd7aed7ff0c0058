/*
 * Meta block of an API response: a status code and message, server timestamps and request
 * rate-limit counters. None of these is nullable, so missing numbers read as 0 and missing dates
 * as DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class ResponseMetaModel
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("serverTime")]
        public DateTime ServerTime { get; set; }
        [JsonProperty("lastUpdatedTime")]
        public DateTime LastUpdatedTime { get; set; }
        [JsonProperty("requestRateLimit")]
        public int RequestRateLimit { get; set; }
        [JsonProperty("requestRateLimitReset")]
        public int RequestRateLimitReset { get; set; }
        [JsonProperty("requestsRemaining")]
        public int RequestsRemaining { get; set; }
    }
}
