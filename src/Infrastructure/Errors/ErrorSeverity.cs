namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Errors
{
    /// <summary>
    /// Error is first, so a message that sets no severity is shown as an error.
    /// </summary>
    public enum ErrorSeverity
    {
        Error,
        Warning
    }
}
