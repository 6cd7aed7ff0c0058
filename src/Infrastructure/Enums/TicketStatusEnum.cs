using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// State of an upload ticket. Processing is first: polling goes on until Completed or Failed.
    /// </summary>
    public enum TicketStatusEnum
    {
        [EnumMember(Value = "processing")]
        Processing,

        [EnumMember(Value = "completed")]
        Completed,

        [EnumMember(Value = "failed")]
        Failed
    }
}
