/*
 * Lets the collections list load more items on scroll-to-bottom only while the tab's view model
 * reports a selected collection. Otherwise it returns before the base behavior runs the bound
 * command.
 */
using System.Windows;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;

namespace Lannolia.OutlookDesktopAddIn.Behaviors
{
    internal class CollectionsLoadMoreItemsBehavior : ListBoxLoadMoreItemsAbstractBehavior<CollectionsTabViewModel>
    {
        protected override void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            base.AssociatedObject_Loaded(sender, e);

            _viewModel = AssociatedObject.DataContext as CollectionsTabViewModel;
        }

        protected override void OnBottomOfListBoxReached()
        {
            if (!_viewModel.IsCollectionSelected)
                return;

            base.OnBottomOfListBoxReached();
        }
    }
}
