/*
 * Code-behind for a tab that lists channel nodes. When bound data updates, the list scrolls to the
 * node flagged as last selected, or to the first item if none is flagged. Bring-into-view requests
 * on the list are swallowed so items do not scroll the view on their own; ScrollToTheTop lifts
 * that block only while it scrolls. Enter, Space and left clicks on an item's Grid go to the tab
 * view model or to the item itself.
 */
using System;
using System.Linq;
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
  /// <summary>
  ///   Interaction logic for CollectionsTabItem.xaml
  /// </summary>
  public partial class CollectionsTabItem : IListBoxHost
  {
    public CollectionsTabItem()
    {

      InitializeComponent();
    }

    #region Scroll
    public void ScrollToTheTop()
    {
      // Detaching the handler means a bring-into-view request raised during the scroll is not
      // marked handled; it is reattached right after so later requests are blocked again.
      CollectionListBox.RequestBringIntoView -= ListBoxItemOnRequestBringIntoView;
      CollectionListBox.ScrollToTop();
      CollectionListBox.RequestBringIntoView += ListBoxItemOnRequestBringIntoView;
    }
    #endregion Scroll

    private void ListBox_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Handling the tunneling press stops it from reaching the list and its items, so a right
      // click does not act on them.
      e.Handled = true;
    }

    private void ChannelNodesOnSourceUpdated(object sender, DataTransferEventArgs e)
    {
      var listBox = sender as ListBox;
      if (listBox == null || listBox.Items.Count <= 0)
        return;

      // Every item is cast to ChannelNodeItemViewModel, and Cast throws if any item is another
      // type. For items [A, B flagged IsLastSelected, C] this scrolls to B; with no flag it
      // scrolls to A.
      var lastSelected = listBox.Items.Cast<ChannelNodeItemViewModel>().ToList().FirstOrDefault(i => i.ChannelNode.IsLastSelected);
      if (lastSelected != null)
        listBox.ScrollIntoView(lastSelected);
      else
        listBox.ScrollIntoView(listBox.Items[0]);
    }

    private void ListBoxItemOnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      e.Handled = true;
    }

    #region Breadcrumbs

    private void OnAssetKeyUp(object sender, KeyEventArgs e)
    {
      var viewModel = DataContext as CollectionsTabViewModel;

      if (e.Key == Key.Return)
      {
        // The sender must be a Grid, or the cast in GetNodeIdFromDataContext throws; with no view
        // model the command is skipped.
        var channelNodeId = GetNodeIdFromDataContext(sender);
        viewModel?.OpenCollectionCommand.Execute(channelNodeId);

      }

      if (e.Key == Key.Space)
      {
        // Space flips the item's check state in place without opening anything.
        if (((Grid)sender).DataContext is ChannelNodeItemViewModel itemModel)
          itemModel.IsChecked = !itemModel.IsChecked;
      }
    }

    private string GetNodeIdFromDataContext(object sender)
    {
      var channelModel = ((Grid)sender).DataContext as ChannelModel;
      // Uses a ChannelModel's NodeId first, then the item view model's node id; any other
      // DataContext yields null.
      return channelModel != null ? channelModel.NodeId : (((Grid)sender).DataContext as ChannelNodeItemViewModel)?.ChannelNode.NodeId;
    }

    private void OnAssetClicked(object sender, MouseButtonEventArgs e)
    {
      // Clicks on anything other than a Grid bound to a ChannelNodeItemViewModel are ignored.
      if (!((sender as Grid)?.DataContext is ChannelNodeItemViewModel asset))
        return;

      asset.ToggleSelectedState();
    }

    #endregion Breadcrumbs
  }
}
