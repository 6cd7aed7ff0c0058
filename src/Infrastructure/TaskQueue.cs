/*
 * Runs asynchronous work strictly one item at a time, using a SemaphoreSlim with a single slot
 * shared by both Enqueue overloads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class TaskQueue
    {
        private readonly SemaphoreSlim _semaphore;

        public TaskQueue()
        {
            _semaphore = new SemaphoreSlim(1);
        }

        public async Task<T> Enqueue<T>(Func<Task<T>> taskGenerator)
        {
            // The generator runs only after the slot is taken, so an item's work never starts
            // before the previous one has finished.
            await _semaphore.WaitAsync();
            try
            {
                return await taskGenerator();
            }
            finally
            {
                // Released in finally, so a faulted or cancelled task still lets the next caller
                // proceed.
                _semaphore.Release();
            }
        }

        public async Task Enqueue(Func<Task> taskGenerator)
        {
            await _semaphore.WaitAsync();
            try
            {
                await taskGenerator();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
