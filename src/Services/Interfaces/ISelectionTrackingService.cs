/*
 * Declares the shared record of which channel nodes and collection items the user has picked, with
 * a SelectionChanged event and a count. Items are added as ChannelNodeItemViewModel values,
 * optionally as an entire collection, and removed by ChannelNodeModel or CollectionItemModel. The
 * collection query returns bool?, leaving room for a third state; the search tab reads IsSelected
 * to set each row's check mark.
 */
using System;
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface ISelectionTrackingService
    {
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        int SelectionCount { get; }

        void ItemSelected(ChannelNodeItemViewModel channelNodeViewModel, bool isSelectedEntireCollection = false);
        void ItemDeselected(ChannelNodeModel node);
        void ItemDeselected(CollectionItemModel item);
        bool IsSelected(ChannelNodeItemViewModel channelNodeViewModel);
        bool IsSelected(ChannelNode node);
        bool? IsSelected(CollectionModel collection);
        bool IsSelected(CollectionItemModel node);
        List<ChannelNodeItemViewModel> GetSelectedNodes();
        void Reset();
    }
}
