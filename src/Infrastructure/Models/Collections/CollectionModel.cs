/*
 * Summary of one collection together with its items, building on NodeIdTitleModel.
 * ShowcaseModel.AddAssets finds a collection by matching Id with the selected node's NodeId and
 * reads CollectionItems.Count, so CollectionItems must not be null for a selected collection.
 */
using System;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections
{
    public class CollectionModel : NodeIdTitleModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? ItemsUpdatedAt { get; set; }
        public int ItemsCount { get; set; }
        public string AssetPreviewUrl { get; set; }
        public List<CollectionItemModel> CollectionItems { get; set; }
    }
}
