/*
 * Models a reply whose "response" object holds an asset view: its href, its id and a list of
 * presentations. Each Presentation gives a type, a page count and its URLs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    [Serializable]
    [DataContract]
    public class AssetViewsModelResponse
    {
        [JsonProperty("response")]
        public AssetViewsModel AssetViewsModel { get; set; }
    }

    public class AssetViewsModel
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("presentations")]
        public List<Presentation> Presentations { get; set; }
    }


    public class Presentation
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("numberOfPages")]
        public int NumberOfPages { get; set; }

        /// <summary>
        /// Urls is read through the custom ObjectToArrayConverter instead of the default list
        /// handling.
        /// </summary>
        [JsonProperty("urls")]
        [JsonConverter(typeof(Infrastructure.JsonConverters.ObjectToArrayConverter))]
        public List<string> Urls { get; set; }
    }
}
