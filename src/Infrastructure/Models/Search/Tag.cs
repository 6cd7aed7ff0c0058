/*
 * Holds one tag as the add-in uses it: id, name, link, kind, a facet count kept as text, and the
 * ids of the categories it belongs to.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    [Serializable]
    public class Tag
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Href { get; set; }

        public TagType TagType { get; set; }

        public string FacetCount { get; set; }

        //this is a list of categories ids it's passed by the backend API in order to better check if the tag belongs to category
        //because when we search we get a tagresult, not a tagresponse, so we don't have the parentid information
        public List<string> TagCategoryIds { get; set; }

        /// <summary>
        /// Builds a new tag on each read, with an empty category id list so callers can add to it
        /// without a null check; other members stay null or default.
        /// </summary>
        public static Tag Default => new Tag { TagCategoryIds = new List<string>() };
    }
}
