/*
 * Kinds of channel; Unknown (0) is the default value.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    public enum ChannelTypes
    {
        Unknown,
        Normal,
        /// <summary>
        /// Shares Normal's value (1).
        /// </summary>
        Classic = Normal,
        Template
    }
}
