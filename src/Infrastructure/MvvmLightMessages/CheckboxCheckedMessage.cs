/*
 * Carries a single entity ID string, settable by the sender.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    public class CheckboxCheckedMessage
    {
        /// <summary>
        /// Entity ID.
        /// </summary>
        public string Id { get; set; }
    }
}
