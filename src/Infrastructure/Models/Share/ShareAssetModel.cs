/*
 * Wire form of one shared asset: its id, a page string and its annotations. ToDictionary
 * serializes a list of these into the "assets" form field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Share
{
    public class ShareAssetModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("page")]
        public string Page { get; set; }
        [JsonProperty("annotations")]
        public List<ShareAnnotationModel> Annotations { get; set; }
    }
}
