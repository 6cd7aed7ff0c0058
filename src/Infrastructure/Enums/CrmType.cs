using System.Runtime.Serialization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Kind of CRM instance. The description is the name shown in the "Log to {0}" label.
    /// </summary>
    public enum CrmType
    {
        [EnumMember(Value = "none")]
        [EnumDescription("None")]
        None,

        [EnumMember(Value = "salesforce")]
        [EnumDescription("Salesforce")]
        Salesforce
    }
}
