using System;
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface ITelemetryService
   {
      void Configure(string organizationId, UserModel userModel);
      bool IsConfigured { get; }
      void Notify(Exception exception);
      Task NotifyAsync(Exception exception);
      /// <summary>
      /// Pass additional data along with the exception.
      /// </summary>
      void Notify(Exception exception, ExceptionMetadata exceptionMetadata);
      /// <summary>
      /// Pass additional data along with the exception.
      /// </summary>
      Task NotifyAsync(Exception exception, ExceptionMetadata exceptionMetadata);
   }
}
