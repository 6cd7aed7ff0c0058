/*
 * Declares one asynchronous operation that refreshes a CRM token and reports the outcome as a
 * CrmAuthenticationStatus.
 */
using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
   public interface ICrmAuthenticator
   {
      Task<CrmAuthenticationStatus> RefreshToken();
   }
}
