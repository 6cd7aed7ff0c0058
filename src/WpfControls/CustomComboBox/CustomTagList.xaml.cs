/*
 * Tag filter of the search tab: a toggle that opens a tree of tag categories and tags, each with a
 * check box. Ticking a tag rewrites Filter.SelectedTags; ticking a category ticks its tags. The
 * open state is static (IsButtonToggled), so any click elsewhere in the pane can close the popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox
{
    public partial class CustomTagList : UserControl
    {
        /// <summary>
        /// Static, so every CustomTagList in the process shares one open state; a click anywhere in
        /// the pane can reset it without holding a reference to the control.
        /// </summary>
        private static bool _isButtonToggled;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(CustomTagList));

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register(nameof(Filter), typeof(Filter), typeof(CustomTagList));

        public CustomTagList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with a null sender each time IsButtonToggled changes value. This is the event
        /// signature that lets WPF bindings follow a static property.
        /// </summary>
        public static event System.EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static bool IsButtonToggled
        {
            get => _isButtonToggled;
            set
            {
                // Setting the current value again raises nothing, so bindings are not refreshed in
                // a loop.
                if (_isButtonToggled == value)
                {
                    return;
                }

                _isButtonToggled = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(IsButtonToggled)));
            }
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Filter Filter
        {
            get => (Filter)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        /// <summary>
        /// Unticks every item at every depth, categories included. It then assigns a new empty list
        /// rather than clearing the old one. With no Filter, only the check boxes change.
        /// </summary>
        public void ClearSelections()
        {
            foreach (var item in AllItems())
            {
                item.IsSelected = false;
            }

            if (Filter != null)
            {
                Filter.SelectedTags = new List<TagItem>();
            }
        }

        private void OnTagClicked(object sender, RoutedEventArgs e)
        {
            // For a category, every descendant at any depth copies the category's current
            // IsSelected. Ticking category A with tags t1 and t2 ticks both tags, and unticking A
            // unticks them.
            if ((sender as FrameworkElement)?.DataContext is CheckedItem item && item.ItemType == ItemType.Category)
            {
                foreach (var tag in Flatten(item.Items))
                {
                    tag.IsSelected = item.IsSelected;
                }
            }

            if (Filter != null)
            {
                // Rebuilds the whole selection from the tree instead of adding or removing only
                // the clicked tag. Only Tag items count, so categories never appear. A tag with
                // the same Id under two ticked categories is listed once, named from its first
                // occurrence. CategoryIds stays empty here.
                Filter.SelectedTags = AllItems()
                    .Where(t => t.ItemType == ItemType.Tag && t.IsSelected)
                    .GroupBy(t => t.Id)
                    .Select(g => new TagItem { Id = g.Key, Name = g.First().Name })
                    .ToList();
            }
        }

        /// <summary>
        /// Items in ItemsSource that are not CheckedItem are skipped, and a null ItemsSource gives
        /// an empty list.
        /// </summary>
        private List<CheckedItem> AllItems() => Flatten(ItemsSource?.OfType<CheckedItem>());

        /// <summary>
        /// Depth-first, with each parent placed before its children: category A holding t1 and t2
        /// gives [A, t1, t2]. A null Items list is treated as empty.
        /// </summary>
        private static List<CheckedItem> Flatten(IEnumerable<CheckedItem> items)
        {
            var result = new List<CheckedItem>();
            foreach (var item in items ?? Enumerable.Empty<CheckedItem>())
            {
                result.Add(item);
                result.AddRange(Flatten(item.Items));
            }

            return result;
        }
    }
}
