using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public enum IconPlacement
    {
        Left,
        Right
    }

    /// <summary>
    /// A check box whose label carries an icon, shown on the side IconPlacement names.
    /// </summary>
    public partial class CheckboxWithIcon : CheckBox
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(ImageSource), typeof(CheckboxWithIcon));

        public static readonly DependencyProperty IconPlacementProperty =
            DependencyProperty.Register(nameof(IconPlacement), typeof(IconPlacement), typeof(CheckboxWithIcon),
                new PropertyMetadata(IconPlacement.Left));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(CheckboxWithIcon),
                new PropertyMetadata(string.Empty));

        public CheckboxWithIcon()
        {
            InitializeComponent();
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public IconPlacement IconPlacement
        {
            get => (IconPlacement)GetValue(IconPlacementProperty);
            set => SetValue(IconPlacementProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
