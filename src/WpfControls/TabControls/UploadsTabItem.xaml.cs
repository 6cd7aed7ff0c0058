/*
 * Wires a list of channel nodes in an uploads tab to its UploadTabViewModel, which is read from
 * the DataContext on each use. Keyboard, click and drag-and-drop events on node rows become
 * view-model calls, such as opening a folder, toggling a check mark or changing a folder's hover
 * style. The list's automatic bring-into-view scrolling is suppressed, and the list jumps back to
 * the top whenever its bound source updates.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Extensions = Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions.Extensions;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.TabControls
{
    public partial class UploadsTabItem : IListBoxHost
    {
        /// <summary>
        /// Width reserved for the radio button column in each row grid; OnGridLoaded adds it to the
        /// label's width.
        /// </summary>
        private const double RadioButtonGridWidth = 15;

        public UploadsTabItem()
        {
            InitializeComponent();
        }
        
        public void ScrollToTheTop()
        {
            // The handler below marks bring-into-view requests as handled, so it is detached while
            // scrolling to the top and reattached afterwards.
            this.UploadedNodesList.RequestBringIntoView -= this.ListBoxItemOnRequestBringIntoView;
            Extensions.ScrollToTop(this.UploadedNodesList);
            this.UploadedNodesList.RequestBringIntoView += this.ListBoxItemOnRequestBringIntoView;
        }

        public UploadTabViewModel ViewModel => this.DataContext as UploadTabViewModel;

        private void OnAssetKeyUp(object sender, KeyEventArgs e)
        {
            var viewModel = this.DataContext as UploadTabViewModel;

            // Return opens the row's folder only if the command's CanExecute accepts the node id;
            // with no view model nothing runs.
            if (e.Key == Key.Return)
            {
                var dataContext = ((Grid)sender).DataContext as ChannelNodeItemViewModel;

                if (viewModel?.OpenFolderCommand.CanExecute(dataContext?.ChannelNode?.NodeId) == true)
                {
                    viewModel.OpenFolderCommand.Execute(dataContext?.ChannelNode?.NodeId);
                }
            }
            else if (e.Key == Key.Space)
            {
                // Space flips the row's check state.
                if (((Grid)sender).DataContext is ChannelNodeItemViewModel dataContext)
                {
                    dataContext.IsChecked = !dataContext.IsChecked;
                }
            }
        }

        private void OnItemDragEnter(object sender, DragEventArgs e)
        {
            var senderItem = sender as ChannelNodeItem;
            this.ViewModel.UpdateHoveredFolderStyle(senderItem?.DataContext as ChannelNodeItemViewModel, true);
        }

        private void OnItemDragLeave(object sender, DragEventArgs e)
        {
            var senderItem = sender as ChannelNodeItem;
            this.ViewModel.UpdateHoveredFolderStyle(senderItem?.DataContext as ChannelNodeItemViewModel, false);
        }

        private void OnItemDropped(object sender, DragEventArgs args)
        {
            var senderItem = (sender as ChannelNodeItem)?.DataContext as ChannelNodeItemViewModel;
            // The hover highlight is cleared first, so it resets even when the drop carries no
            // files.
            this.ViewModel.UpdateHoveredFolderStyle(senderItem, false);

            if (!args.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            // Dropping files on a folder or smart folder opens that folder; the dropped paths are
            // not used here.
            if ((string[])args.Data.GetData(DataFormats.FileDrop) != null && senderItem?.ChannelNode != null && senderItem.ChannelNode.IsFolderOrSmartFolder)
            {
                this.ViewModel.OpenFolder(senderItem.ChannelNode?.NodeId);
            }
        }

        private void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;
            var textBlock = grid?.Children[1] as TextBlock;
            // Example: a 120-wide label gives a 135-wide grid; if VisibleNodesGrid is 100 wide,
            // the grid is cut to 85.
            grid.Width = RadioButtonGridWidth + textBlock.ActualWidth;
            if (grid.Width > VisibleNodesGrid.ActualWidth && VisibleNodesGrid.ActualWidth >= RadioButtonGridWidth)
            {
                grid.Width = VisibleNodesGrid.ActualWidth - RadioButtonGridWidth;
            }
        }

        private void ListBoxItemOnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking every request handled stops focus or selection changes from scrolling the
            // list.
            e.Handled = true;
        }

        private void OnChannelNodesSourceUpdated(object sender, DataTransferEventArgs e)
        {
            this.ScrollToTheTop();
        }

        private void OnAssetClicked(object sender, MouseButtonEventArgs e)
        {
            if (!((sender as Grid)?.DataContext is ChannelNodeItemViewModel nodeViewModel))
            {
                return;
            }

            Extensions.ToggleSelectedState(nodeViewModel);
        }
    }
}
