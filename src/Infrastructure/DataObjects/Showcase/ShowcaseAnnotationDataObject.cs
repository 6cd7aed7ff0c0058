/*
 * Maps a showcase annotation entry: an optional page number, a schema version, and the drawing
 * items read from the JSON key items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Showcase
{
    public class ShowcaseAnnotationDataObject
    {
        [JsonProperty("page")]
        public int? Page { get; set; }

        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }

        [JsonProperty("items")]
        public List<ShowcaseAnnotationItemDataObject> AnnotationItems { get; set; }
    }
}
