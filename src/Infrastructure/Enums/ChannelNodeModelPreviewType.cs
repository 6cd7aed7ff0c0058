namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Where a node shown in a tab came from, which decides how its preview is loaded. Channel is
    /// first because nodes converted from the channel tree do not set it.
    /// </summary>
    public enum ChannelNodeModelPreviewType
    {
        Channel,
        Personal,
        Collection,
        CollectionItem,
        ExperienceChannel,
        MyUpload,
        Search,
        SearchV3
    }
}
