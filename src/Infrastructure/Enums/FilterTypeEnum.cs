using Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// File types the search can be filtered by. The description is the search object type the
    /// facet buckets carry; ExperiencesFolders counts both "node" and "webapp" buckets.
    /// </summary>
    public enum FilterTypeEnum
    {
        [EnumDescription("photo")]
        Photo,

        [EnumDescription("video")]
        Video,

        [EnumDescription("audio")]
        Audio,

        [EnumDescription("document")]
        Document,

        [EnumDescription("page")]
        Page,

        [EnumDescription("url")]
        Url,

        [EnumDescription("3d-model")]
        ThreeDimensional,

        [EnumDescription("node")]
        ExperiencesFolders
    }
}
