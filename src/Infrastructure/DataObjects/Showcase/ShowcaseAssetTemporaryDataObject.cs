/*
 * Maps a showcase asset entry with an asset id string, an optional page number, and annotations
 * read from the JSON key annotationsList.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Showcase
{
    public class ShowcaseAssetTemporaryDataObject
    {
        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        [JsonProperty("annotationsList")]
        public IList<ShowcaseAnnotationDataObject> AnnotationsList { get; set; }

        [JsonProperty("page")]
        public int? Page { get; set; }
    }
}
