/*
 * Carries a read-only tab index that is set once through the constructor.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class TabProcessingMessage
    {
        public int TabIndex { get; }

        public TabProcessingMessage(int tabIndex)
        {
            TabIndex = tabIndex;
        }
    }
}
