/*
 * Loading spinner that registers its own Height, Width and Foreground dependency properties, with
 * a default size of 7 by 7 and a default brush parsed from a hex color string.
 */
using System.Windows;
using System.Windows.Media;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class Spinner
    {
        /// <summary>
        /// Registered with Spinner as the owner. The Height and Width wrappers below hide the
        /// inherited FrameworkElement members, so code holding a Spinner reference reads and writes
        /// these properties.
        /// </summary>
        public static DependencyProperty HeightProperty =
            DependencyProperty.Register(
                "Height",
                typeof(double),
                typeof(Spinner),
                new UIPropertyMetadata(7d));


        public static DependencyProperty WidthProperty =
            DependencyProperty.Register(
                "Width",
                typeof(double),
                typeof(Spinner),
                new UIPropertyMetadata(7d));

        /// <summary>
        /// The default brush is built once, when the type initializes, and every Spinner that does
        /// not set Foreground shares it.
        /// </summary>
        public static DependencyProperty ForegroundProperty =
            DependencyProperty.Register(
                "Foreground",
                typeof(Brush),
                typeof(Spinner),
                new UIPropertyMetadata(new BrushConverter().ConvertFrom("#2d2e83") as SolidColorBrush));

        public Spinner()
        {
            InitializeComponent();
        }

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }
    }
}
