/*
 * Declares IconPlacement, which has two values: Left and Right.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public enum IconPlacement
    {
        Left,
        Right
    }
}
