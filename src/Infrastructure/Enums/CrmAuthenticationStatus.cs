using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// CRM connection state read from "auth/status". Invalid is first so that an Authentication
    /// that was never read (CrmInstance.Default) counts as not connected.
    /// </summary>
    public enum CrmAuthenticationStatus
    {
        [EnumMember(Value = "invalid")]
        Invalid,

        [EnumMember(Value = "valid")]
        Valid,

        [EnumMember(Value = "authenticated")]
        Authenticated
    }
}
