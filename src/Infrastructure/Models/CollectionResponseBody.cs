/*
 * Generic list reply: CollectionResponse gives the count and items of T, and
 * CollectionResponseBody wraps it under "response" beside the meta block. Count is taken as sent
 * and is not checked against Items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CollectionResponse<T>
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("items")]
        public List<T> Items { get; set; }
    }

    [DataContract]
    public class CollectionResponseBody<T>
    {
        [JsonProperty("meta")]
        public ResponseMetaModel MetaModel { get; set; }

        [JsonProperty("response")]
        public CollectionResponse<T> Response { get; set; }
    }
}
