/*
 * Wraps one suggested object of type T together with the boolean read from "manual".
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CrmCollectionSuggestionsResponse<T>
    {
        [JsonProperty("object")]
        public T Object { get; set; }

        [JsonProperty("manual")]
        public bool Manual { get; set; }
    }
}
