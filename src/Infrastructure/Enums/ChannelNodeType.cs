using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Channel node type as the server writes it. The string values are compared with
    /// ChannelNodeModel.Type and parsed back with Enum.TryParse(..., ignoreCase: true), so each
    /// one spells its member name; Folder is compared lower-cased.
    /// </summary>
    public enum ChannelNodeType
    {
        [EnumMember(Value = "collection")]
        Collection,

        [EnumMember(Value = "smartCollection")]
        SmartCollection,

        [EnumMember(Value = "album")]
        Album,

        [EnumMember(Value = "folder")]
        Folder,

        [EnumMember(Value = "userCollection")]
        UserCollection,

        [EnumMember(Value = "item")]
        Item,

        [EnumMember(Value = "document")]
        Document,

        [EnumMember(Value = "uri")]
        Uri
    }
}
