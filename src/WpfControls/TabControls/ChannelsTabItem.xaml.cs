/*
 * Tab that shows channels and the nodes inside a channel in two list boxes and handles input on
 * their item grids. Bring-into-view requests are swallowed so that selecting an item does not
 * scroll. Both lists scroll to the top when the node binding updates. Enter opens the item's
 * folder through OpenFolderCommand, while Space or a click toggles a node.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.OutlookDesktopAddIn.ViewModel.TabViewModels;

namespace Lannolia.OutlookDesktopAddIn.WpfControls.TabControls
{
    public partial class ChannelsTabItem : IListBoxHost
    {
        public ChannelsTabItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers that swallow RequestBringIntoView are removed during the scroll, so the
        /// scroll is not blocked. Removing them before adding them back keeps one subscription per
        /// list: ChannelNodesList is already subscribed in markup, and ChannelsList gets its
        /// subscription the first time this runs.
        /// </summary>
        public void ScrollToTheTop()
        {
            ChannelNodesList.RequestBringIntoView -= ListBoxItemOnRequestBringIntoView;
            ChannelsList.RequestBringIntoView -= ListBoxItemOnRequestBringIntoView;

            Extensions.ScrollToTop(ChannelNodesList);
            Extensions.ScrollToTop(ChannelsList);

            ChannelNodesList.RequestBringIntoView += ListBoxItemOnRequestBringIntoView;
            ChannelsList.RequestBringIntoView += ListBoxItemOnRequestBringIntoView;
        }

        /// <summary>
        /// Scroll the list box to the top when the binding target is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelNodesOnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs on ChannelNodesList's TargetUpdated, so a newly bound set of nodes starts
            // scrolled to the top.
            ScrollToTheTop();
        }

        /// <summary>
        /// Make sure the binding doesn't scroll to the top on every selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItemOnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from reaching the enclosing ScrollViewer, which
            // would otherwise scroll the item into view.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Enter and Space key events for each channel's nodes and sub-nodes
        /// - When the user presses Enter, the OpenFolderCommand is being executed
        /// - When the user presses Space, the current selected item's "IsChecked" state is toggled
        /// </summary>
        /// <param name="sender">Grid that contains the actual node or subnode</param>
        /// <param name="e">KeyEventArgs</param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as ChannelTabViewModel;

            // Channel grids route KeyUp here and node grids route KeyDown here, so Enter works for
            // both, while Space only affects node grids.
            if(e.Key == Key.Return)
            {
                var targetNodeId = GetNodeIdFromDataContext(sender);
                viewModel.OpenFolderCommand.Execute(targetNodeId);
            }

            else if(e.Key == Key.Space && sender is Grid grid && grid.DataContext is ChannelNodeItemViewModel nodeItemViewModel)
            {
                // toggle the current IsChecked state
                nodeItemViewModel.IsChecked = !nodeItemViewModel.IsChecked;
            }

        }

        private string GetNodeIdFromDataContext(object sender)
        {
            // A ChannelModel gives its own NodeId, and a ChannelNodeItemViewModel gives the NodeId
            // of its ChannelNode. Any other data context gives null, which is still passed to
            // OpenFolderCommand.
            if (((Grid)sender).DataContext is ChannelModel channel)
            {
                return channel.NodeId;
            }
            else
            {
                return ((Grid)sender).DataContext is ChannelNodeItemViewModel node ? node.ChannelNode.NodeId : null;

            }
        }

        /// <summary>
        /// Handles the mouse left button click event for each asset represented in the channel tab.
        /// </summary>
        /// <param name="sender">Grid that contains the actual node or subnode</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void OnAssetClicked(object sender, MouseButtonEventArgs e)
        {
            // toggle the current IsChecked state
            if (!((sender as Grid)?.DataContext is ChannelNodeItemViewModel node))
            {
                // Clicks on grids bound to anything other than a ChannelNodeItemViewModel are
                // ignored.
                return;
            }

            // Unlike Space, which flips IsChecked directly, a click goes through
            // ToggleSelectedState.
            node.ToggleSelectedState();
        }
    }
}
