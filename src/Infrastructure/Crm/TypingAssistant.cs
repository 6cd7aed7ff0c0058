/*
 * Debounces typing: each TextChanged call restarts a one-shot timer, and Idled fires once the
 * wait, 300 ms by default, passes without another call.
 */
using System;
using System.Threading;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Crm
{
    public class TypingAssistant
    {
        /// <summary>
        /// Starts with an empty handler so raising the event never finds it null.
        /// </summary>
        public event EventHandler Idled = (sender, args) => { };

        private readonly int _waitingMilliSeconds;
        private readonly System.Threading.Timer _waitingTimer;
        public TypingAssistant(int waitingMilliSeconds = 300)
        {
            _waitingMilliSeconds = waitingMilliSeconds;
            // The timer is created unstarted; its callback runs on a thread-pool thread, so
            // handlers must move to the UI thread themselves.
            _waitingTimer = new System.Threading.Timer((p) =>
            {
                Idled(this, EventArgs.Empty);
            });
        }

        public void TextChanged()
        {
            // An infinite period makes it fire once per quiet spell.
            _waitingTimer.Change(_waitingMilliSeconds, Timeout.Infinite);
        }
    }
}
