/*
 * Builds a warning-level error that cannot be closed but offers a refresh. The parameterless
 * constructor uses a resource text that is read once into a static field.
 */
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Errors
{
    public class InternetConnectivityErrorMessage : ErrorMessage
    {
        static string ErrorMessageString = Resources.NoInternetMessage;

        public InternetConnectivityErrorMessage()
            : this(ErrorMessageString) { }

        public InternetConnectivityErrorMessage(string message)
            : base(message)
        {
            AllowClose = false;
            AllowRefresh = true;
            Severity = ErrorSeverity.Warning;
        }
    }
}
