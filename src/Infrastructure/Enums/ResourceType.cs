using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// What an upload answered with: the asset itself, or a ticket to poll while it is processed.
    /// </summary>
    public enum ResourceType
    {
        [EnumMember(Value = "asset")]
        Asset,

        [EnumMember(Value = "ticket")]
        Ticket
    }
}
