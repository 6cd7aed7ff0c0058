/*
 * Groups an asset id, a link id and a collection id, all set by the constructor.
 * ShowcaseTemporaryDataObject.GetAssets copies all three into ShowcaseAssetModel objects.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects.Showcase
{
    public class AssetInfo
    {
        public AssetInfo(string assetId, string linkId, string collectionId)
        {
            AssetId = assetId;
            LinkId = linkId;
            CollectionId = collectionId;
        }

        public string AssetId { get; set; }

        public string LinkId { get; set; }

        public string CollectionId { get; set; }
    }
}
