/*
 * Keeps a WPF Popup placed beside its target while the host window is dragged. Once the popup
 * loads, the behavior climbs from the PlacementTarget to its topmost ancestor. If that ancestor is
 * a Window, it hooks the window's message loop, and each WM_MOVING message calls Update so the
 * popup recomputes its position.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class AutoRepositionPopupBehavior : Behavior<Popup>
    {
        /// <summary>
        /// Walks up the visual tree for Visual and Visual3D nodes and the logical tree for
        /// everything else. It returns the last non-null ancestor, and a null start returns null.
        /// </summary>
        private DependencyObject GetTopmostParent(DependencyObject element)
        {
            var parent = element;
            var topmostParent = element;
            while (parent is not null)
            {
                topmostParent = parent;
                parent = parent is Visual || parent is Visual3D
                    ? VisualTreeHelper.GetParent(parent)
                    : LogicalTreeHelper.GetParent(parent);
            }
            return topmostParent;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
        }

        const int WM_MOVING = 0x0216;
        /// <summary>
        /// Returns zero and leaves bHandled false, so the window still processes every message
        /// normally.
        /// </summary>
        private IntPtr HwndMessageHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            if (msg == WM_MOVING) Update();
            return IntPtr.Zero;
        }

        public void Update()
        {
            // Switching Placement away and back makes the Popup recalculate its position while
            // keeping the configured mode; a Relative popup is switched away to Absolute.
            var placement = AssociatedObject.Placement;
            AssociatedObject.Placement = placement == PlacementMode.Relative ? PlacementMode.Absolute : PlacementMode.Relative;
            AssociatedObject.Placement = placement;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (GetTopmostParent(AssociatedObject.PlacementTarget) is Window window)
            {
                var windowInteropHelper = new WindowInteropHelper(window);
                HwndSource hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
                hwndSource?.AddHook(HwndMessageHook);
            }
        }
    }
}
