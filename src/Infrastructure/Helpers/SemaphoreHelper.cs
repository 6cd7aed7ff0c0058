/*
 * Exposes one shared semaphore with a single slot, so at most one caller holds
 * RefreshTokenSemaphore at a time.
 */
using System.Threading;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public class SemaphoreHelper
    {
        public static readonly SemaphoreSlim RefreshTokenSemaphore = new SemaphoreSlim(1, 1);
    }
}
