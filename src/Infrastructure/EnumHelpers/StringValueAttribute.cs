using System;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.EnumHelpers
{
    /// <summary>
    /// Gives an enum member a text value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
