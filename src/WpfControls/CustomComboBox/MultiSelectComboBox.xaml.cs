/*
 * File-type filter of the search tab: a toggle that opens a list of types with check boxes.
 * Ticking a type rewrites Filter.SelectedTypes. The open state is the static
 * MultiComboBoxViewModel.IsButtonToggled, which the pane resets on clicks elsewhere.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox
{
    public partial class MultiSelectComboBox : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(MultiSelectComboBox));

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register(nameof(Filter), typeof(Filter), typeof(MultiSelectComboBox));

        public MultiSelectComboBox()
        {
            InitializeComponent();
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
        /// Unticks every item and sets SelectedTypes to a new empty list. With no Filter, only the
        /// check boxes are cleared.
        /// </summary>
        public void ClearSelections()
        {
            foreach (var item in Items())
            {
                item.IsSelected = false;
            }

            if (Filter != null)
            {
                Filter.SelectedTypes = new List<CheckedItem>();
            }
        }

        /// <summary>
        /// Without this peer, UI Automation would see a generic user control rather than a combo
        /// box.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new MultiSelectComboBoxAutomationPeer(this);

        private void OnTypeClicked(object sender, RoutedEventArgs e)
        {
            if (Filter != null)
            {
                // Replaces SelectedTypes with the ticked CheckedItem objects themselves, in
                // ItemsSource order. The list is flat, so unlike the tag filter there is no
                // category cascade.
                Filter.SelectedTypes = Items().Where(i => i.IsSelected).ToList();
            }
        }

        /// <summary>
        /// Builds a fresh list on each call. Entries that are not CheckedItem are dropped, and a
        /// null ItemsSource yields an empty list.
        /// </summary>
        private List<CheckedItem> Items() => ItemsSource?.OfType<CheckedItem>().ToList() ?? new List<CheckedItem>();
    }
}
