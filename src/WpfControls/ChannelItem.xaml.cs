/*
 * One row of the channels tab. BaseChannel is the row's item: a ChannelModel shows the channel's
 * image and title, a ChannelNodeItemViewModel shows it as a ChannelNodeItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class ChannelItem : UserControl
    {
        public static readonly DependencyProperty BaseChannelProperty =
            DependencyProperty.Register(nameof(BaseChannel), typeof(object), typeof(ChannelItem));

        public ChannelItem()
        {
            InitializeComponent();
        }

        public object BaseChannel
        {
            get => GetValue(BaseChannelProperty);
            set => SetValue(BaseChannelProperty, value);
        }
    }
}
