/*
 * Holds an error message with display options. Closing defaults to allowed, refreshing to
 * disallowed, and severity to the enum's default value.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Errors
{
    public class ErrorMessage
    {
        public bool AllowClose { get; set; } = true;

        public ErrorMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public ErrorSeverity Severity { get; set; }

        public bool AllowRefresh { get; set; }
    }
}
