using System.Runtime.Serialization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Asset type as the server writes it ("type", "filetype", "objectType"). The string values
    /// are the content object types the search requests name; GetEnumMemberStringValue() gives
    /// them back as the node type the views compare with ("photo", "video", "3d-model", ...).
    /// Folders come from the search as "node"; code that needs "folder" uses Folder.ToString().
    /// </summary>
    public enum AssetType
    {
        [EnumMember(Value = "photo")]
        Photo,

        [EnumMember(Value = "video")]
        Video,

        [EnumMember(Value = "audio")]
        Audio,

        [EnumMember(Value = "document")]
        Document,

        [EnumMember(Value = "page")]
        Page,

        [EnumMember(Value = "url")]
        Url,

        [EnumMember(Value = "3d-model")]
        ThreeDimensional,

        [EnumMember(Value = "webapp")]
        WebApp,

        [EnumMember(Value = "node")]
        Folder
    }
}
