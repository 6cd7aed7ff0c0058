/*
 * Declares one operation that opens a given URL string in a browser.
 */
namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IBrowserService
    {
        void OpenBrowser(string url);
    }
}
