/*
 * Maps a temporary showcase record: a showcase id, collection ids, and the assets it refers to.
 * The assets come either as full AssetInfo entries or as bare id strings, and GetAssets turns
 * either form into ShowcaseAssetModel objects.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Showcase
{
    public class ShowcaseTemporaryDataObject
    {
        [JsonProperty("showcaseId")]
        public string ShowcaseId { get; set; }

        [JsonProperty("assetsIds")]
        public IList<string> AssetsIds { get; set; }

        [JsonProperty("collectionIds")]
        public IList<string> CollectionsIds { get; set; }

        [JsonProperty("assets")]
        public List<AssetInfo> Assets { get; set; }

        public List<ShowcaseAssetModel> GetAssets()
        {
            // Assets takes precedence whenever it is non-null, even when empty, and AssetsIds is
            // then ignored.
            if (Assets != null)
            {
                return Assets.Select(asset => new ShowcaseAssetModel
                {
                    AssetId = asset.AssetId,
                    LinkId = asset.LinkId,
                    CollectionId = asset.CollectionId
                }).ToList();
            }

            // Without Assets, each id goes through ConverterExtension.Convert. When both lists are
            // null, an empty list is returned rather than null.
            return AssetsIds?.Select(assetId => ConverterExtension.Convert(assetId)).ToList() ?? new List<ShowcaseAssetModel>();
        }
    }
}
