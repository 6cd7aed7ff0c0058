/*
 * Declares an empty class with no state or behavior.
 */
namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class OpenNoInternetConnectionView
    { }
}
