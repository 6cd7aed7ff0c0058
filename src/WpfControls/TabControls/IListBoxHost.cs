/*
 * Declares a one-method contract, ScrollToTheTop, taking no arguments.
 */
namespace Lannolia.OutlookDesktopAddIn.WpfControls.TabControls
{
    public interface IListBoxHost
    {
        void ScrollToTheTop();
    }
}
