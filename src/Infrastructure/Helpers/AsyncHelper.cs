using System;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the asynchronous function on the thread pool and blocks until it ends, so its
        /// continuations never wait for the blocked caller's (UI) synchronization context.
        /// Exceptions come out unwrapped.
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
