/*
 * Maps a showcase asset entry: its annotation list plus an optional numeric unique id and an
 * optional page. Both are null when absent from the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Showcase
{
    public class ShowcaseAssetDataObject
    {
        [JsonProperty("annotations")]
        public IList<ShowcaseAnnotationDataObject> Annotations { get; set; }

        [JsonProperty("uniqueId")]
        public int? UniqueId { get; set; }

        [JsonProperty("page")]
        public int? Page { get; set; }
    }
}
