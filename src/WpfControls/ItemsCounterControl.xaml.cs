/*
 * Control that holds a loaded-item count and a total-item count, a boolean EnablePagingCount flag
 * and a collection name, all as dependency properties that a parent view can bind. It contains no
 * logic beyond registering these properties and wrapping them.
 */
using System.Windows;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    public partial class ItemsCounterControl
    {
        public ItemsCounterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to 10, the same as LoadedItemsCount, so when neither is bound both read 10
        /// rather than zero.
        /// </summary>
        public static readonly DependencyProperty TotalItemsCountProperty =
            DependencyProperty.Register(nameof(TotalItemsCount), typeof(int), typeof(ItemsCounterControl),
                new PropertyMetadata(10));

        public static readonly DependencyProperty LoadedItemsCountProperty =
            DependencyProperty.Register(nameof(LoadedItemsCount), typeof(int), typeof(ItemsCounterControl),
                new PropertyMetadata(10));

        /// <summary>
        /// Defaults to true, so the flag stays on unless a binding or a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty EnablePagingCountProperty =
            DependencyProperty.Register(nameof(EnablePagingCount), typeof(bool), typeof(ItemsCounterControl),
                new PropertyMetadata(true));

        /// <summary>
        /// Defaults to an empty string rather than null, so reading CollectionName gives a non-null
        /// value when it was never set.
        /// </summary>
        public static readonly DependencyProperty CollectionNameProperty =
            DependencyProperty.Register(nameof(CollectionName), typeof(string), typeof(ItemsCounterControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Bindings write the registered properties directly and do not pass through these
        /// wrappers.
        /// </summary>
        public int TotalItemsCount
        {
            get => (int)GetValue(TotalItemsCountProperty);
            set => SetValue(TotalItemsCountProperty, value);
        }

        public int LoadedItemsCount
        {
            get => (int)GetValue(LoadedItemsCountProperty);
            set => SetValue(LoadedItemsCountProperty, value);
        }

        public bool EnablePagingCount
        {
            get => (bool)GetValue(EnablePagingCountProperty);
            set => SetValue(EnablePagingCountProperty, value);
        }

        public string CollectionName
        {
            get => (string)GetValue(CollectionNameProperty);
            set => SetValue(CollectionNameProperty, value);
        }
    }
}
