/*
 * Tag kind; its only member serializes as "tag".
 */
using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    public enum TagType
    {
        [EnumMember(Value = "tag")]
        Tag
    }
}
