/*
 * Attribute holding a description text, set once through its constructor and not settable from
 * outside.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes
{
    public class EnumDescriptionAttribute : Attribute
    {
        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
