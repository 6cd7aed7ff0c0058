/*
 * A popup that moves keyboard focus to the first focusable element inside its content each time it
 * opens.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public class KeyboardEnhancedPopup : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }
    }
}
