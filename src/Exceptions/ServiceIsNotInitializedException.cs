/*
 * Exception for using a service before it has been initialized, built either from the service
 * type, whose short name goes into a fixed message, or from a given message.
 */
using System;
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Exceptions
{
    public class ServiceIsNotInitializedException : ApplicationException
    {
        private const string ExceptionMessage = "Attempt to use uninitialized service '{0}'. Initialize it before usage.";
        /// <summary>
        /// The [NotNull] annotation marks serviceType as required, since its Name is read directly.
        /// </summary>
        public ServiceIsNotInitializedException([NotNull] Type serviceType) : this($"Attempt to use uninitialized service '{serviceType.Name}'. Initialize it before usage.")
        {
        }

        public ServiceIsNotInitializedException(string message) : base(message)
        {
        }
    }
}
