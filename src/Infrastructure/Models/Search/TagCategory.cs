/*
 * Models tag categories. TagCategory is a tree node holding its tags and child categories along
 * with ParentId and Position; TagCategoryResponse is the flat JSON form carrying only id, name,
 * parent id and position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [Serializable]
    public class TagCategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public int Position { get; set; }
        public List<Tag> Tags { get; set; }
        public List<TagCategory> TagCategories { get; set; }

        /// <summary>
        /// A fresh node on each read, with empty tag and child lists so a tree can be filled
        /// without null checks.
        /// </summary>
        public static TagCategory Default => new TagCategory
        {
            Tags = new List<Tag>(),
            TagCategories = new List<TagCategory>()
        };
    }

    [DataContract]
    public class TagCategoryResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }
    }
}
