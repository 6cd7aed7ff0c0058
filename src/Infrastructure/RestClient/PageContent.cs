/*
 * Two DTOs for one page of results, with counts, entity tag and last-modified value. The search
 * variant adds the query actually searched and an alternative query with its own count.
 */
using System;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    /// <summary>
    /// Counts are uint, so they cannot be negative.
    /// </summary>
    public class PageSearchContent<TItem>
    {
        public uint PageNumber { get; set; }
        public uint ItemsNumber { get; set; }
        public string ETagValue { get; set; }
        public DateTime? LastModifiedValue { get;set; }
        public List<TItem> Items { get; set; }
        public string SearchedQuery { get; set; }
        public uint AlternativeItemsNumber { get; set; }
        public string AlternativeQuery { get; set; }
    }

    /// <summary>
    /// PageSearchContent without the query fields.
    /// </summary>
    public class PageContent<TItem>
    {
        public uint PageNumber { get; set; }
        public uint ItemsNumber { get; set; }
        public string ETagValue { get; set; }
        public DateTime? LastModifiedValue { get; set; }
        public List<TItem> Items { get; set; }
    }
}
