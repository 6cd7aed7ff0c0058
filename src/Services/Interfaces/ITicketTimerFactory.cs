/*
 * Declares a factory that creates one TicketTimer for a given ticket id string.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface ITicketTimerFactory
   {
      TicketTimer Create(string ticketId);
   }
}
