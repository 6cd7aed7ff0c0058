/*
 * Carries one read-only flag, fixed at construction, telling whether person objects are enabled.
 */
namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
    public class SetCrmColumnsWidth
    {
        public bool PersonObjectsEnabled { get; }

        public SetCrmColumnsWidth(bool personObjectsEnabled)
        {
            PersonObjectsEnabled = personObjectsEnabled;
        }
    }
}
