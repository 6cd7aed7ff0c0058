/*
 * Plain data record for one annotation mark: its type, colour, text, size and a nested list of
 * numbers. Newtonsoft.Json reads and writes each property under the lower-case key in its
 * attribute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections
{
    public class AnnotationItemModel
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("color")]
        public string Color { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("size")]
        public double Size { get; set; }
        /// <summary>
        /// Each inner list is a run of numbers; nothing here checks its length or layout.
        /// </summary>
        [JsonProperty("points")]
        public List<List<double>> Points { get; set; }
    }
}
