/*
 * Maps one tag from the JSON reply: id, name, link, its kind read from the resourcetype key, and
 * the ids of the categories it belongs to, which the Tag model keeps in TagCategoryIds.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [DataContract]
    public class TagResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("resourcetype")]
        public TagType ResourceType { get; set; }

        [JsonProperty("tagCategoryIds")]
        public List<string> TagCategoryIds { get; set; }
    }
}
