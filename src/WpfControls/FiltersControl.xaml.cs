/*
 * A filter bar for file types and tags. Its "Clear all" button resets both pickers and reruns the
 * search with an empty filter through the main view model's search tab. The control exposes its
 * filter, tags and file types as dependency properties for binding. An automation peer adds the
 * types combo box to the UI Automation tree.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.WpfControls.CustomComboBox;

namespace Lannolia.OutlookDesktopAddIn.WpfControls
{
    /// <summary>
    /// Interaction logic for FiltersControl.xaml
    /// </summary>
    public partial class FiltersControl : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance, and each new control overwrites it.
        /// </summary>
        public static FiltersControl Control;

        public FiltersControl()
        {
            InitializeComponent();
            Control = this;
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new FiltersControlAutomationPeer(this);

        public Filter Filter
        {
            get { return (Filter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        public static DependencyProperty FilterProperty =
           DependencyProperty.Register("Filter", typeof(Filter),
               typeof(FiltersControl), new PropertyMetadata());

        public ObservableCollection<TagItem> Tags
        {
            get { return (ObservableCollection<TagItem>)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }
        /// <summary>
        /// The collection in the metadata is a single default instance, shared by every control
        /// whose Tags is never set.
        /// </summary>
        public static readonly DependencyProperty TagsProperty =
            DependencyProperty.Register("Tags", typeof(ObservableCollection<TagItem>),
                typeof(FiltersControl), new PropertyMetadata(new ObservableCollection<TagItem>(), PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public List<CheckedItem> FileTypes
        {
            get { return (List<CheckedItem>)GetValue(FileTypesProperty); }
            set { SetValue(FileTypesProperty, value); }
        }

        public static readonly DependencyProperty FileTypesProperty =
            DependencyProperty.Register("FileTypes", typeof(List<CheckedItem>),
                typeof(FiltersControl), new PropertyMetadata());


        public int SelectedTypesCount { get; set; }

        public int SelectedTagsCount { get; set; }

        public void ClearFilter(object sender, RoutedEventArgs routedEventArgs)
        {
            // The local filter is reset even when the data context is not the main view model, and
            // in that case nothing else is cleared.
            Filter = new Filter();

            if (!(DataContext is MainViewModel mainViewModel)) return;

            // Both toggle flags are static and shared by every picker of those types, so they are
            // reset here before the selections are wiped.
            if (MultiComboBoxViewModel.IsButtonToggled)
            {
                MultiComboBoxViewModel.IsButtonToggled = false;
            }

            if (CustomTagList.IsButtonToggled)
            {
                CustomTagList.IsButtonToggled = false;
            }

            TagList.ClearSelections();
            TypesComboBox.ClearSelections();

            mainViewModel.TabsControlViewModel.SearchTabViewModel.Filter = new Filter();
            // IsClearAllAction is true only for the span of the DoSearch call, which lets the
            // search tell a clear-all from a normal query.
            mainViewModel.TabsControlViewModel.SearchTabViewModel.IsClearAllAction = true;
            mainViewModel.TabsControlViewModel.SearchTabViewModel.DoSearch();
            mainViewModel.TabsControlViewModel.SearchTabViewModel.IsClearAllAction = false;
            mainViewModel.TabsControlViewModel.SearchTabViewModel.IsEnterSearchQueryVisible = true;
        }
    }
    
    internal class FiltersControlAutomationPeer : FrameworkElementAutomationPeer
    {
        public FiltersControlAutomationPeer(FrameworkElement owner) : base(owner)
        { }

        protected override string GetClassNameCore()
        {
            // Gives UI Automation a fixed class name for this control.
            return "FiltersControl";
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = base.GetChildrenCore();
            // Adds a peer for the types combo box to the base children. When the base returns
            // null, null is passed on unchanged.
            if (children != null && Owner is FiltersControl filtersControl)
            {
                children.Add(new MultiSelectComboBoxAutomationPeer(filtersControl.TypesComboBox));
            }
            return children;
        }
    }
}
