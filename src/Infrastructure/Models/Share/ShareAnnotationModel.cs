/*
 * Wire form of one annotation in a share request. GetShareAssetModels fills it from an
 * AnnotationModel, turning the integer page into a string and passing Data through as items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Share
{
    public class ShareAnnotationModel
    {
        [JsonProperty("page")]
        public string Page { get; set; }
        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }
        [JsonProperty("items")]
        public List<AnnotationItemModel> Items { get; set; }
    }
}
