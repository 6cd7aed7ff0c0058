/*
 * Exception carrying an error message and a flag for whether that message should be shown;
 * CrmRules throws it with the flag false and no message on its silent path.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;

namespace Lannolia.OutlookDesktopAddIn.Exceptions
{
    public class CrmGeneralException : Exception
    {
        public bool IsErrorMessageVisible { get; set; }
        public ErrorMessage ErrorMessage { get; set; }

        public CrmGeneralException(bool isErrorMessageVisible, ErrorMessage errorMessage)
        {
            IsErrorMessageVisible = isErrorMessageVisible;
            ErrorMessage = errorMessage;
        }
    }
}
