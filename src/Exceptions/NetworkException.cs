/*
 * Application exception for network failures, built from a message with or without the underlying
 * exception as its inner exception.
 */
using System;

namespace Lannolia.OutlookDesktopAddIn.Exceptions
{
    public class NetworkException : ApplicationException
    {
        public NetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public NetworkException(string message) : base(message)
        {
        }
    }
}
