/*
 * Maps a JSON collection record: its id, name and update time, plus the items wrapped in a
 * CollectionResponse. ItemsUpdatedAt is nullable, so a null or missing JSON value leaves it null.
 */
using System;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections
{
    public class CollectionDataObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("itemsUpdatedAt")]
        public DateTime? ItemsUpdatedAt { get; set; }

        [JsonProperty("collectionItems")]
        public CollectionResponse<CollectionItemDataObject> CollectionItems { get; set; }
    }
}
