/*
 * Carries one spelling suggestion from the search reply: the suggested query text and the result
 * count given with it.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [DataContract]
    public class ImprovedSearchSpellResults
    {
        [JsonProperty("resultCount")]
        public int ResultCount { get; set; }

        [JsonProperty("suggestedQuery")]
        public string SuggestedQuery { get; set; }
    }
}
