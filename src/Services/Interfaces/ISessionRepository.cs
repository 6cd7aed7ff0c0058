/*
 * Declares saving a Session and clearing the stored session.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface ISessionRepository
    {
        void SaveSession(Session session);
        void ClearSession();
    }
}
