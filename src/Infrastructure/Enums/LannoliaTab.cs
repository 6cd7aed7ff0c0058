namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// The tabs by index, in the order TabsControlViewModel.GetTabsList() returns them.
    /// </summary>
    public enum LannoliaTab
    {
        Recent,
        Channels,
        Collections,
        Uploads,
        Search
    }
}
