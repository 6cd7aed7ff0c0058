namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search
{
    /// <summary>
    /// Filter of one FilterOption in a search request. No code sets one yet, so it carries no
    /// fields.
    /// </summary>
    public class RequestFilter
    {
    }
}
