/*
 * Carries the ID of a node, set by the sender, with no other data.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class OpenFolderFromSearchTabMessage
    {
        /// <summary>
        /// Node ID.
        /// </summary>
        public string NodeId { get; set; }
    }
}
