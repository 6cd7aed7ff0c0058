/*
 * Asset or page entry for a shared showcase, with its annotations, page number, collection,
 * position, page range and shareability flags. Equality covers only AssetId, Page and annotations,
 * so lists and sets treat entries that differ in other fields as the same.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases
{
    [Serializable]
    public class ShowcaseAssetModel
    {
        public string AssetId { get; set; }
        public string AssetName { get; set; }
        public List<AnnotationModel> AnnotationsList { get; set; }
        public int? Page { get; set; }
        public string CollectionId { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// RangeStart 2 and RangeEnd 5 give true, while both left at 0 give false.
        /// </summary>
        public bool HasLockedPages => RangeStart != RangeEnd;
        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }
        public string LinkId { get; set; }

        public bool IsNotShareableLockedPage { get; set; }
        public bool IsAssetShareable { get; set; }

        /// <summary>
        /// Hashing only AssetId agrees with Equals, since equal entries always share an AssetId,
        /// and a null id hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return AssetId?.GetHashCode() ?? 0;
        }

        public override bool Equals(object obj)
        {
            var compareWith = obj as ShowcaseAssetModel;
            if (compareWith == null)
                return false;
            // Two null lists match and a null list never matches a non-null one. Otherwise the
            // elements are compared in order with AnnotationModel's own Equals.
            var compareAnnotationListToEachOther = AnnotationsList != null
                ? compareWith.AnnotationsList != null && AnnotationsList.SequenceEqual(compareWith.AnnotationsList)
                : compareWith.AnnotationsList == null;
            return (AssetId == compareWith.AssetId) && (compareAnnotationListToEachOther) && (Page == compareWith.Page);
        }
    }

}
