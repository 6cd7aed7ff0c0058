/*
 * Wraps System.Threading.Timer as an event-based timer whose OnTick runs on a thread-pool thread.
 * Setting Interval restarts it, and Enabled only suppresses raising the event.
 */
using System;
using System.Threading;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    public class Timer : IDisposable
    {
        private readonly System.Threading.Timer timer;
        private TimeSpan interval;

        public Timer(TimeSpan interval)
        {
            timer = new System.Threading.Timer(TimerProc);
            Interval = interval;
            Enabled = true;
        }

        public event EventHandler OnTick;

        /// <summary>
        /// When false, the underlying timer still fires; TimerProc just skips OnTick.
        /// </summary>
        public bool Enabled { get; set; }

        public TimeSpan Interval
        {
            get { return interval; }
            set
            {
                interval = value;
                // A zero due time makes the callback fire at once and then repeat every interval,
                // so assigning Interval always restarts the schedule.
                timer.Change(new TimeSpan(0), interval);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        protected void RaiseOnTick(object sender, EventArgs e)
        {
            if (OnTick != null)
            {
                OnTick(sender, e);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so handlers that touch UI must marshal to the UI thread
        /// themselves.
        /// </summary>
        private void TimerProc(object state)
        {
            if (Enabled)
            {
                RaiseOnTick(state, new EventArgs());
            }
        }
    }
}
