/*
 * Holds just the preview download link of a template asset.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class TemplateAsset
    {
        public string PreviewDownloadLink { get; set; }
    }
}
