/*
 * Search reply body: meta plus a response holding main and alternative result sets of T.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class SearchResponseBody<T>
    {
        [JsonProperty("meta")]
        public ResponseMetaModel MetaModel { get; set; }

        [JsonProperty("response")]
        public SearchResponse<T> Response { get; set; }
    }
}
