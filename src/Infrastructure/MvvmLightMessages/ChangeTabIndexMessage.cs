/*
 * Carries a read-only tab index, set once in the constructor, to whatever receives it.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class ChangeTabIndexMessage
    {
        public int TabIndex { get; }

        public ChangeTabIndexMessage(int tabIndex)
        {
            TabIndex = tabIndex;
        }
    }
}
