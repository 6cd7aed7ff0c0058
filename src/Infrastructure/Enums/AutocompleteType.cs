using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Kind of an autocomplete suggestion. Content must stay first (0): the converter treats 0 as
    /// a plain suggestion and anything else as history.
    /// </summary>
    public enum AutocompleteType
    {
        [EnumMember(Value = "content")]
        Content,

        [EnumMember(Value = "history")]
        History
    }
}
