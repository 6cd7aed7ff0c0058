using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// State of an organisation feature. Disabled is first so a missing value does not turn the
    /// feature on.
    /// </summary>
    public enum FeatureStatus
    {
        [EnumMember(Value = "disabled")]
        Disabled,

        [EnumMember(Value = "enabled")]
        Enabled
    }
}
