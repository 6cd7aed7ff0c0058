/*
 * Turns data objects from the service into the add-in's collection, item, annotation and
 * channel-tree models, and adds list helpers used around them. The main path is
 * GetItemsWithLockPages: it numbers the items, groups them by asset, and for each asset collapses
 * every fully present locked page range into one item whose Pages hold the rest of that range.
 * Items from a range with missing pages are flagged as not shareable. The showcase helpers split a
 * collection's items into shareable and unshareable by Id, and remove showcase assets whose links
 * are gone. Generic helpers cover null-tolerant AddRange, deep copy by binary serialization, and
 * recursive checkbox-tree selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    internal static class CollectionConverterExtension
    {
        /// <summary>
        /// The collection preview is taken from the first item with a non-empty preview URL, or is
        /// an empty string if there is none. ItemsCount comes from the caller and defaults to 0; it
        /// is not counted from the items. Each item model here gets only preview, asset, type and
        /// name, so its Id, Page and annotations keep their defaults.
        /// </summary>
        public static CollectionModel Convert(this CollectionDataObject dataObject, int itemsCount = 0)
        {
            var collectionItemWithPreview = dataObject.CollectionItems.Items.FirstOrDefault(x => !string.IsNullOrEmpty(x.AssetPreviewUrl));
            
            return new CollectionModel
            {
                Id = dataObject.Id,
                Name = dataObject.Name,
                ItemsUpdatedAt = dataObject.ItemsUpdatedAt,
                UpdatedAt = dataObject.UpdatedAt,
                AssetPreviewUrl = collectionItemWithPreview != null ? collectionItemWithPreview.AssetPreviewUrl : string.Empty,
                ItemsCount = itemsCount,
                CollectionItems = dataObject.CollectionItems.Items.Select(s => new CollectionItemModel
                {
                    AssetPreviewUrl = s.AssetPreviewUrl ?? s.Asset?.PreviewDownloadLink,
                    Asset = s.Asset,
                    Type = s.Type,
                    Name = s.Name
                }).ToList()
            };
        }
        /// <summary>
        /// Each annotation's JSON is parsed during conversion. If any annotation throws
        /// JsonSerializationException, the item is still returned, with an empty annotation list in
        /// place of all of them.
        /// </summary>
        public static CollectionItemModel Convert(this CollectionItemDataObject dataObject)
        {
            try
            {
                return new CollectionItemModel
                {
                    Id = dataObject.Id,
                    Type = dataObject.Type,
                    Name = dataObject.Name,
                    AssetPreviewUrl = dataObject.AssetPreviewUrl ?? dataObject.Asset?.PreviewDownloadLink,
                    Annotations = dataObject.Annotations?.Select(x => x.Convert()).ToList(),
                    Asset = dataObject.Asset,
                    Page = dataObject.Page
                };
            }
            catch(JsonSerializationException)
            {
                return new CollectionItemModel
                {
                    Id = dataObject.Id,
                    Type = dataObject.Type,
                    Name = dataObject.Name,
                    AssetPreviewUrl = dataObject.AssetPreviewUrl ?? dataObject.Asset?.PreviewDownloadLink,
                    Annotations = new List<AnnotationModel>(),
                    Asset = dataObject.Asset,
                    Page = dataObject.Page
                };
            }
        }

        /// <summary>
        /// UpdatedAt is the later of the two timestamps. For example, if items changed after the
        /// collection itself was last updated, the items timestamp is used. Collection nodes are
        /// always marked shareable.
        /// </summary>
        public static ChannelNodeModel Convert(this CollectionModel collection, bool? isChecked = false)
        {
            return new ChannelNodeModel
            {
                Type = ChannelNodeType.UserCollection.GetEnumMemberStringValue(),
                Title = collection.Name,
                NodeId = collection.Id,
                PreviewUrl = collection.AssetPreviewUrl,
                ItemsCount = collection.ItemsCount,
                UpdatedAt = (collection.ItemsUpdatedAt > collection.UpdatedAt) ? collection.ItemsUpdatedAt : collection.UpdatedAt,
                IsShareable = true,
                IsChecked = isChecked,
                PreviewType = ChannelNodeModelPreviewType.Collection
            };
        }
        
        /// <summary>
        /// A null source is treated as nothing to add rather than an error.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            if (source == null) return;
            foreach (var element in source)
                target.Add(element);
        }

        /// <summary>
        /// Only the first item's asset is checked. A non-null LockedPages list counts as locked
        /// even when it is empty.
        /// </summary>
        public static bool HasLockedPages(this List<CollectionItemModel> collectionItemModels)
        {
            return collectionItemModels.FirstOrDefault()?.Asset?.LockedPages != null;
        }

        public static List<CollectionItemModel> GetItemsWithLockPages(this List<CollectionItemModel> collectionItemModels)
        {
            var index = 0;
            // Index is written onto the caller's items in their original order, so the final
            // OrderBy can restore that order after the per-asset grouping.
            collectionItemModels.ForEach(c => c.Index = index++);
            // Items whose Asset is null fall together into one group with a null key.
            var groupedByAsset = collectionItemModels.GroupBy(c => c.Asset?.Id);
            var lockedPages = new List<CollectionItemModel>();
            foreach (var item in groupedByAsset)
                lockedPages.AddRange(GetLockedPagesFromCollectionItems(item.ToList()));
            return lockedPages.OrderBy(o=> o.Index).ToList();
        }
        
        private static List<CollectionItemModel> GetLockedPagesFromCollectionItems(List<CollectionItemModel> collectionItemModels)
        {
            // The locked ranges are read from the group's first item, since every item in a group
            // shares the same asset Id.
            var lockedPagesRanges = collectionItemModels.FirstOrDefault()?.Asset?.LockedPages;

            if(lockedPagesRanges == null || lockedPagesRanges.Count == 0)
                return collectionItemModels;

            var result = new List<CollectionItemModel>();
            // Each entry must be "start-end" with integer bounds, otherwise parsing throws. For
            // example, "3-5" becomes (3,5).
            var pageRanges = lockedPagesRanges.Select(c => new Tuple<int,int>(int.Parse(c.Split('-')[0]), int.Parse(c.Split('-')[1]))).ToList();
            
            foreach (var collectionItem in collectionItemModels)
            {
                var page = collectionItem.Page;
                // Page is nullable, and a null page matches no range.
                var currentRange = pageRanges.FirstOrDefault(r => r.Item1 <= page && r.Item2 >= page);
                var isRangeNotCompleted = RangeIsNotComplete(currentRange, collectionItemModels, collectionItem.Asset.Id);
                
                // Items outside every range, or inside a range that has pages missing, stay as
                // separate items labelled "Page N". For example, with range 3-5 and items only for
                // pages 3 and 5, the count is 2, not 3, so both items are kept and flagged as
                // non-shareable locked pages.
                if(currentRange == null || isRangeNotCompleted)
                {
                    if (collectionItem.Asset != null) collectionItem.Asset.Description = page == null ? "" : $"Page {page}";
                    
                    if (isRangeNotCompleted)
                    {    
                        var itemsFromRange = GetItemsFromRange(currentRange, collectionItemModels, collectionItem.Asset.Id);
                        foreach (var item in itemsFromRange)
                        {
                            item.IsNotShareableLockedPage = true;
                        }
                    }
                    result.Add(collectionItem);
                    continue;
                }
                
                // For a complete range, the start page's item is kept as the representative. For
                // range 3-5 with pages 3, 4 and 5 in order, page 3 is added, and pages 4 and 5 are
                // skipped because the last result is page 3. This relies on the range's pages
                // coming directly after its start page in the list.
                if(currentRange.Item1 != page && result.LastOrDefault()?.Page == currentRange.Item1) continue;
                
                AddLockedPage(collectionItemModels, collectionItem, currentRange, result);
            }
            return result;
        }

        private static List<CollectionItemModel> GetItemsFromRange(Tuple<int, int> range, List<CollectionItemModel> items, string assetId)
        {
            return items.Where(i => i.Asset?.Id == assetId && i.Page >= range.Item1 && i.Page <= range.Item2).ToList();
        }

        private static bool RangeIsNotComplete(Tuple<int, int> range, List<CollectionItemModel> items, string assetId)
        {
            // No range means nothing can be incomplete, which lets callers pass the result of
            // FirstOrDefault straight in.
            if(range == null) return false;
            // A complete range 3-5 needs exactly 3 matching items for this asset. Duplicate pages
            // are counted too.
            var rangeOccurence = items.Count(i=> i.Asset?.Id == assetId && i.Page >=range.Item1 && i.Page <=range.Item2);
            return rangeOccurence != range.Item2 - range.Item1 + 1;
        }

        /// <summary>
        /// Mutates the representative's asset, giving it the description "Pages 3-5" and its
        /// RangeStart and RangeEnd. It then appends the items for pages 4..5 of the same asset to
        /// its Pages list, which is not cleared here.
        /// </summary>
        private static void AddLockedPage(List<CollectionItemModel> collectionItemModels, CollectionItemModel collectionItem, Tuple<int,int> currentRange, List<CollectionItemModel> lockedPages)
        {
            collectionItem.Asset.Description = $"Pages {currentRange.Item1}-{currentRange.Item2}";
            collectionItem.Asset.RangeStart = currentRange.Item1;
            collectionItem.Asset.RangeEnd = currentRange.Item2;
            lockedPages.Add(collectionItem);
            
            for (var i = collectionItem.Asset.RangeStart + 1; i <= collectionItem.Asset.RangeEnd; i++)
            {
                var pageItem = collectionItemModels.FirstOrDefault(p => p.Page == i && p.Asset.Id == collectionItem.Asset.Id);
                if (pageItem != null) collectionItem.Pages.Add(pageItem);
            }
        }

        public static string GetDefaultIconUrl(this CollectionItemModel collectionItemModel)
        {
            // ThreeDimensional maps to "3D"; any other type uses its lower-cased enum name, for
            // example a type named X gives "x.png" under Resources\DefaultIcons beside the
            // assembly.
            var fileType = collectionItemModel.Type.Equals(AssetType.ThreeDimensional) ? "3D" : collectionItemModel.Type.ToString().ToLower();
            return PathHelper.GetAssemblyLocation() + "\\Resources\\DefaultIcons\\" + fileType + ".png";
        }

        public static List<ShowcaseAssetModel> RemoveDeletedAssets(this ShowcaseModel showcase, List<string> newLinks, List<string> oldLinks)
        {
            var deletedShowcaseAssets = new List<ShowcaseAssetModel>();
            // deleted links should be filtered by linkId for showcase and by id for collection, otherwise showcase editing is broken
            var deletedLinks = oldLinks.Where(l => newLinks.All(s => s.GetQueryParam("linkId") != l.GetQueryParam("linkId")) || newLinks.All(s => s.GetQueryParam("id") != l.GetQueryParam("id"))).ToList();

            // If nothing was deleted but ListsAreEqual reports the lists as different, only
            // duplicates are removed and null is returned. Callers must therefore tell null apart
            // from an empty list.
            if (!deletedLinks.Any() && !newLinks.ListsAreEqual(oldLinks))
            {
                showcase.ShowcaseAssetModels = showcase.ShowcaseAssetModels.Distinct().ToList();
                return null;
            }

            // Assets are matched to deleted links by the link's linkId query parameter against
            // LinkId.
            bool IsDeletedLinkForShowcaseAssetExists(ShowcaseAssetModel a) => deletedLinks.Any(l => l.GetQueryParam("linkId") == a.LinkId);

            deletedShowcaseAssets.AddRange(showcase.ShowcaseAssetModels.FindAll(IsDeletedLinkForShowcaseAssetExists));
            showcase.ShowcaseAssetModels.RemoveAll(IsDeletedLinkForShowcaseAssetExists);
            // Removed assets are returned; the list is empty when nothing was deleted.
            return deletedShowcaseAssets;
        }

        /// <summary>
        /// Without locked pages, this always returns true. With locked pages, it returns true only
        /// when pageCount equals end minus start. For example, start 3 and end 5 accept pageCount 2
        /// and reject 3.
        /// </summary>
        public static bool IsLockPageShareable(bool hasLockedPages, int start, int end, int pageCount)
        {
            if (!hasLockedPages)
                return true;

            if (pageCount == end - start) return true;
            
            return false;
        }

        public static List<ShowcaseAssetModel> GetAllShareableAssets(this CollectionModel collection)
        {
            var result = new List<ShowcaseAssetModel>();
            // Pages is cleared on every item before the check, discarding earlier range grouping;
            // this changes the collection's own items.
            collection.CollectionItems.ForEach(c => c.Pages.Clear());
            var nonShareableIds = FindNonShareableAssetIds(collection.CollectionItems);
            // Filtering is by Id, so any item that shares an Id with a non-shareable item is
            // excluded too.
            var assets = collection.CollectionItems.Where(c => nonShareableIds.All(s => s != c.Id)).ToList().Select(x => x.Convert(collection.Id)).ToList();
            result.AddRange(assets);
            return result;
        }

        public static List<ShowcaseAssetModel> GetAllUnshareableAssets(this CollectionModel collection)
        {
            var result = new List<ShowcaseAssetModel>();
            collection.CollectionItems.ForEach(c => c.Pages.Clear());
            var nonShareableIds = FindNonShareableAssetIds(collection.CollectionItems);
            // This is the complement of GetAllShareableAssets, using the same Id-based test.
            var assets = collection.CollectionItems.Where(c => nonShareableIds.Any(n => n == c.Id)).ToList().Select(x => x.Convert(collection.Id)).ToList();
            result.AddRange(assets);
            return result;
        }

        private static List<string> FindNonShareableAssetIds(List<CollectionItemModel> collectionItems)
        {
            return collectionItems.Where(model => !model.IsShareable()).Select(a => a.Id).ToList();
        }

        public static AnnotationModel GetAnnotationForThumbnail(this ChannelNodeModel channelNode)
        {
            // Returns the default annotation for a missing node, for no annotations, or for an
            // archived node.
            if (channelNode?.Annotations == null || channelNode.Annotations.Count == 0 || channelNode.IsArchived)
                return AnnotationModel.Default;

            // Annotations are stored zero-based, so node page 1 looks up annotation page 0. A null
            // Page also yields 0.
            var firstPage = (channelNode.Page - 1).GetValueOrDefault();
            return channelNode.Annotations.FirstOrDefault(a => a.Page == firstPage) ?? AnnotationModel.Default;
        }

        private static AnnotationModel Convert(this AnnotationDataObject dataObject)
        {
            // Data holds a JSON array. An empty value or the literal "null" gives an empty list
            // instead of being parsed.
            var data = dataObject.Data.IsNullOrEmpty() || dataObject.Data == "null"
                ? new List<AnnotationItemDataObject>()
                : JsonConvert.DeserializeObject<List<AnnotationItemDataObject>>(dataObject.Data);
            return new AnnotationModel
            {
                Page = dataObject.Page - 1,
                SchemaVersion = dataObject.SchemaVersion,
                Data = data.Where(x => x != null).Select(Convert).ToList()
            };
        }

        private static AnnotationItemModel Convert(this AnnotationItemDataObject annotationItem)
        {
            return new AnnotationItemModel()
            {
                Type = annotationItem.Type,
                Color = annotationItem.Color,
                Text = annotationItem.Text,
                Size = annotationItem.Size,
                Points = annotationItem.Points
            };
        }

        public static T DeepCopy<T>(this T item)
        {
            // Null input returns default without serializing.
            if (item == null)
            {
                return default;
            }

            // The copy is a serialize-then-deserialize round trip, so every object in T's graph
            // must be serializable or Serialize throws. The stream is closed only on success.
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, item);
            stream.Seek(0, SeekOrigin.Begin);
            var result = (T) formatter.Deserialize(stream);
            stream.Close();
            return result;
        }

        public static void ToggleSelectedById(this List<CheckedItem> items, string id, bool checkedItemIsSelected)
        {
            foreach (var item in items)
            {
                // Category nodes are never matched themselves; only their children are searched,
                // to any depth. Every leaf with the id is updated, not just the first.
                if (item.ItemType == ItemType.Category)
                {
                    ToggleSelectedById(item.Items, id, checkedItemIsSelected);
                }
                else if (item.Id == id)
                {
                    item.IsSelected = checkedItemIsSelected;
                }
            }
        }

        public static List<CheckedItem> GetAllCheckedItems(this List<CheckedItem> items)
        {
            var result = new List<CheckedItem>();

            // The walk is depth-first, and a node's selected descendants come before the node
            // itself. Any node with children, category or not, is also added if it is selected.
            foreach (var item in items)
            {
                if (item.Items != null && item.Items.Count > 0)
                {
                    var selectedItems = GetAllCheckedItems(item.Items);
                    result.AddRange(selectedItems);
                }

                if (item.IsSelected)
                {
                    result.Add(item);
                }
            }

            return result;
        }
    }
}
