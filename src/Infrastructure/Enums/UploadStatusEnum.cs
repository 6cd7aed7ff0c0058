/*
 * Upload states; None (0) is the default before any is set.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    public enum UploadStatusEnum
    {
        None,
        Uploading,
        Processing,
        Failed
    }
}
