/*
 * Holds an asset identifier together with its app link string.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects
{
    public class ExperienceAsset
    {
        public string Id { get; set; }

        public string AppLink { get; set; }
    }
}
