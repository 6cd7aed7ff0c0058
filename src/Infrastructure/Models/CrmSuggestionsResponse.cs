/*
 * Groups suggestion wrappers of type T into related-object and person-object lists, each read from
 * its own JSON array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [DataContract]
    public class CrmSuggestionsResponse<T>
    {
        [JsonProperty("relatedObjects")]
        public List<CrmCollectionSuggestionsResponse<T>> RelatedObjects { get; set; }
        [JsonProperty("personObjects")]
        public List<CrmCollectionSuggestionsResponse<T>> PersonObjects { get; set; }
    }
}
