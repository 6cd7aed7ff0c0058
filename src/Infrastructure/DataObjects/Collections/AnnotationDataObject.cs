/*
 * Maps a JSON annotation record with keys page, schemaVersion and data, and keeps the data payload
 * as one unparsed string.
 */
using System;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections
{
    [Serializable]
    public class AnnotationDataObject
    {
        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
