/*
 * Maps one autocomplete suggestion from the JSON reply: the asset id, the label to show, the asset
 * type and the kind of suggestion, the last two being enums bound by their JsonProperty keys.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [DataContract]
    public class AutocompleteResult
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("type")]
        public AssetType Type { get; set; }

        [JsonProperty("suggestionType")]
        public AutocompleteType SuggestionType { get; set; }
    }
}
