namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    /// <summary>
    /// Whether a CheckedItem in the tag filter is a tag category or a tag.
    /// </summary>
    public enum ItemType
    {
        Category,
        Tag
    }
}
