/*
 * Empty message class; receivers react to its type alone, since it carries no data.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class ChannelNodesCheckedChangedMessage
    {
    }
}
