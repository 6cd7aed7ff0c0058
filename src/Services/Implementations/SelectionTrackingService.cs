/*
 * Tracks which channel nodes the user has selected, as a list of view models each stored under a
 * key taken from the node's NodeId or, failing that, its AssetId. A node counts as selected only
 * while an entry with its key exists and that entry's view model has IsChecked set to true.
 * Entries whose IsChecked is null are left out of both the count and GetSelectedNodes. Selecting,
 * deselecting and Reset raise SelectionChanged with the current count, and deselection through any
 * model type comes down to removing entries by string key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    /// <summary>
    /// Keeps the key computed at selection time; lookups compare against this stored key, not
    /// against the view model's current ids.
    /// </summary>
    internal class ChannelNodeItemWithKey
    {
        public string Key { get; set; }
        public ChannelNodeItemViewModel ChannelNodeItemViewModel { get; set; }
    }

    public class SelectionTrackingService : ISelectionTrackingService
    {
        private readonly List<ChannelNodeItemWithKey> _selectedItems = new List<ChannelNodeItemWithKey>();

        /// <summary>
        ///     Notify the subscribers that the underlying selection has changed
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged = delegate { };

        public void ItemSelected(ChannelNodeItemViewModel channelNodeViewModel,
            bool isSelectedEntireCollection = false)
        {
            // NodeId wins when present, so a node with both ids is stored under NodeId; a node
            // with neither is ignored and raises no event.
            var nodeId = channelNodeViewModel?.ChannelNode?.NodeId
                         ?? channelNodeViewModel?.ChannelNode?.AssetId;

            if (string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            // Removing the stored entry for this key first lets the incoming view model replace it
            // instead of being turned away by the check below.
            if (isSelectedEntireCollection)
            {
                var collectionNode = _selectedItems.FirstOrDefault(x => x.Key == nodeId);
                if (collectionNode != null)
                {
                    _selectedItems.Remove(collectionNode);
                }
            }

            // Checks both NodeId and AssetId and requires IsChecked to be true; on a match the
            // method returns without raising the event.
            if (IsSelected(channelNodeViewModel))
            {
                return;
            }

            _selectedItems.Add(new ChannelNodeItemWithKey
            {
                ChannelNodeItemViewModel = channelNodeViewModel,
                Key = nodeId
            });

            OnSelectionChanged(SelectionCount);
        }

        public void ItemDeselected(ChannelNodeModel node)
        {
            // Reads the current window's selected tab through ViewModelLocator, so this overload
            // needs a main view model to exist.
            var processingOrUploadingItems = ViewModelLocator.GetCurrentWindowMainViewModel().TabsControlViewModel.ChannelNodesOnSelectedTab
                .Any(x => (x.UploadStatus == UploadStatusEnum.Processing || x.UploadStatus == UploadStatusEnum.Uploading)
                          && x.ChannelNode.NodeId == node?.NodeId);
            
            // Nodes still processing or uploading, null nodes and non-shareable nodes keep their
            // selection.
            if (processingOrUploadingItems || node?.IsShareable != true)
            {
                return;
            }

            // Both keys are cleared because the entry may have been stored under either one; each
            // removal raises its own SelectionChanged.
            if (node.AssetId != node.NodeId)
            {
                ItemDeselected(node.AssetId);
            }

            ItemDeselected(node.NodeId);
        }

        public void ItemDeselected(CollectionItemModel item)
        {
            ItemDeselected(item.Id);
        }

        public bool IsSelected(ChannelNodeItemViewModel channelNodeViewModel)
        {
            if (IsSelected(channelNodeViewModel.ChannelNode.NodeId).GetValueOrDefault())
            {
                return true;
            }

            return IsSelected(channelNodeViewModel.ChannelNode.AssetId).GetValueOrDefault();
        }

        public bool IsSelected(ChannelNode node)
        {
            if (IsSelected(node.Id).GetValueOrDefault())
            {
                return true;
            }
            
            return IsSelected(node.Asset?.Id).GetValueOrDefault();
        }

        public bool? IsSelected(CollectionModel collection)
        {
            // Returns the raw nullable IsChecked, so a caller can tell null from false; a null
            // collection looks up an empty id and gets false.
            return IsSelected(collection?.Id ?? string.Empty);
        }

        public bool IsSelected(CollectionItemModel node)
        {
            return IsSelected(node.Id).GetValueOrDefault();
        }

        public List<ChannelNodeItemViewModel> GetSelectedNodes()
        {
            // Example: entries with IsChecked true, false and null give two nodes here and a
            // SelectionCount of 2.
            return _selectedItems.Select(x => x.ChannelNodeItemViewModel).Where(i => i.IsChecked.HasValue).ToList();
        }

        public void Reset()
        {
            _selectedItems.Clear();
            // This is the only call that passes true as the second event argument.
            OnSelectionChanged(SelectionCount, true);
        }

        public int SelectionCount 
            => _selectedItems.Count(i => i.ChannelNodeItemViewModel.IsChecked.HasValue);

        private void ItemDeselected(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return;
            }

            var node = _selectedItems.FirstOrDefault(x => x.Key == nodeId);
            if (node != null)
            {
                _selectedItems.Remove(node);
            }

            // The event fires even when no entry matched the key.
            OnSelectionChanged(SelectionCount);
        }

        private bool? IsSelected(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return false;
            }

            // Returns the entry's IsChecked instead of true, so an entry that is unchecked or null
            // does not count as selected.
            if (_selectedItems.Any(x => x.Key == nodeId))
            {
                var item = _selectedItems.FirstOrDefault(i => i.Key == nodeId);

                if (item != null)
                {
                    return item.ChannelNodeItemViewModel.IsChecked;

                }
            }

            return false;
        }

        private void OnSelectionChanged(int selectionCount, bool isPluginOpening = false)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(selectionCount, isPluginOpening));
        }
    }
}
