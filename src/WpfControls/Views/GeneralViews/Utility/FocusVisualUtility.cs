/*
 * Attached property that gives an element a shared focus rectangle: AppliesTo="Standard" sets the
 * element's FocusVisualStyle to a dashed rectangle drawn around it when it gets keyboard focus.
 * Any other value leaves the element's own focus visual in place.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.Views.GeneralViews.Utility
{
    public static class FocusVisualUtility
    {
        /// <summary>
        /// The only AppliesTo value that has any effect; the comparison in OnAppliesToChanged is
        /// ordinal, so "standard" in lower case does nothing.
        /// </summary>
        public const string Standard = "Standard";

        private static Style _standardFocusVisualStyle;

        /// <summary>
        /// Defaults to null, so elements that never set it keep their own FocusVisualStyle.
        /// </summary>
        public static readonly DependencyProperty AppliesToProperty =
            DependencyProperty.RegisterAttached("AppliesTo", typeof(string), typeof(FocusVisualUtility),
                new PropertyMetadata(null, OnAppliesToChanged));

        public static string GetAppliesTo(DependencyObject element) => (string)element.GetValue(AppliesToProperty);

        public static void SetAppliesTo(DependencyObject element, string value) => element.SetValue(AppliesToProperty, value);

        private static void OnAppliesToChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not FrameworkElements are skipped, and changing the value away
            // from Standard later leaves the style set here in place, since nothing resets it.
            if (d is FrameworkElement element && (string)e.NewValue == Standard)
            {
                element.FocusVisualStyle = StandardFocusVisualStyle;
            }
        }

        private static Style StandardFocusVisualStyle
        {
            get
            {
                // The style is built once on first use, and that same instance then goes to every
                // element set to Standard.
                if (_standardFocusVisualStyle != null)
                {
                    return _standardFocusVisualStyle;
                }

                var rectangle = new FrameworkElementFactory(typeof(Rectangle));
                rectangle.SetValue(Shape.StrokeProperty, new SolidColorBrush(Color.FromRgb(0x2D, 0x2E, 0x83)));
                rectangle.SetValue(Shape.StrokeThicknessProperty, 1d);
                // Dash lengths are multiples of StrokeThickness, so at thickness 1 this gives
                // 2-pixel dashes with 2-pixel gaps.
                rectangle.SetValue(Shape.StrokeDashArrayProperty, new DoubleCollection { 2, 2 });
                rectangle.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

                var style = new Style(typeof(Control));
                style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate { VisualTree = rectangle }));
                // Sealing makes any later change to its setters throw, so the shared instance
                // cannot be altered through one element.
                style.Seal();
                _standardFocusVisualStyle = style;
                return style;
            }
        }
    }
}
