/*
 * Marker attribute with no members, allowed only on fields such as enum members.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultEnumMemberAttribute : Attribute
    {
    }
}
