/*
 * Search result page of T: the server's count, the items and the query string; Count is taken as
 * sent, not computed from Items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CollectionSearchResponse<T>
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("items")]
        public List<T> Items { get; set; }

        [JsonProperty("query")]
        public string Query { get; set; }
    }
}
