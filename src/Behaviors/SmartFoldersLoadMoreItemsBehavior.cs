/*
 * Uses the base load-more behavior with no extra conditions.
 */
namespace Lannolia.OutlookDesktopAddIn.Behaviors
{
    public class SmartFoldersLoadMoreItemsBehavior : ListBoxLoadMoreItemsAbstractBehavior
    {
    }
}
