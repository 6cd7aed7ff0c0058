/*
 * Declares a class with no members, so it carries no data or behavior.
 */
namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class OpenLanguageSettingsPopup
    {
    }
}
