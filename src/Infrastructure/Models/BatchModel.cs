/*
 * Batch body serialized as a "requests" array of method and URL pairs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class BatchModel
    {
        public BatchModel()
        {
            // Starting empty lets callers add requests without a null check.
            Requests = new List<BatchRequest>();
        }
        [JsonProperty("requests")]
        public List<BatchRequest> Requests { get; set; }
    }
}
