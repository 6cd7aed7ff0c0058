/*
 * Same as a collection body, but the collection is read from "data" instead of "response".
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class TagsCollectionResponseBody<T>
    {
        [JsonProperty("meta")]
        public ResponseMetaModel MetaModel { get; set; }

        [JsonProperty("data")]
        public CollectionResponse<T> Response { get; set; }
    }
}
