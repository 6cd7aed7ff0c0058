namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    /// <summary>
    /// Used when the user has entered an invalid url.
    /// </summary>
    public class InvalidUrlFormatMessage
    {
    }
}
