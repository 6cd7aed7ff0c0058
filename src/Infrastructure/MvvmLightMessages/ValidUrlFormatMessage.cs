namespace Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages
{
    /// <summary>
    /// Used when the user has entered an valid url.
    /// </summary>
    public class ValidUrlFormatMessage
    {
    }
}
