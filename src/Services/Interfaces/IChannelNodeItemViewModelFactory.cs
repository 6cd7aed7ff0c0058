/*
 * Declares the factory that turns a ChannelNodeModel into its ChannelNodeItemViewModel; the search
 * tab hands it to the results' Convert step.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IChannelNodeItemViewModelFactory
    {
        ChannelNodeItemViewModel Create(ChannelNodeModel channelNodeModel);
    }
}
