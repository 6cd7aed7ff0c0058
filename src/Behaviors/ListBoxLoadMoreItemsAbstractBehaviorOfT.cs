/*
 * Adds a typed view model field, set from the list box's DataContext on first Loaded; it stays
 * null if the DataContext is not a TViewModel.
 */
using System.Windows;
using GalaSoft.MvvmLight;

namespace Lannolia.OutlookDesktopAddIn.Behaviors
{
    internal abstract class ListBoxLoadMoreItemsAbstractBehavior<TViewModel> : ListBoxLoadMoreItemsAbstractBehavior where TViewModel : ViewModelBase
    {
        protected TViewModel _viewModel;

        protected override void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            base.AssociatedObject_Loaded(sender, e);

            _viewModel = AssociatedObject.DataContext as TViewModel;
        }
    }
}
