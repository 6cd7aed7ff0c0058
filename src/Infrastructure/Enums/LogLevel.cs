namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Ordered from most to least verbose: a message is written when its level is at or above the
    /// logger's level, so a logger level at or below Debug writes debug output. None, passed when debug
    /// mode is switched off, sets no level of its own.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        None
    }
}
