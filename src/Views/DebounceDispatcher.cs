using System;
using System.Windows.Threading;

namespace Lannolia.OutlookDesktopAddIn.Views
{
    /// <summary>
    /// Runs an action once calls have stopped coming for the given interval: each call stops the
    /// pending timer and starts a new wait. The action runs on the dispatcher's thread.
    /// </summary>
    public class DebounceDispatcher
    {
        private DispatcherTimer _timer;

        public void Debounce(int interval, Action<object> action, object param = null,
            DispatcherPriority priority = DispatcherPriority.ApplicationIdle, Dispatcher disp = null)
        {
            _timer?.Stop();

            // This DispatcherTimer constructor starts the timer.
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority, (sender, args) =>
            {
                ((DispatcherTimer)sender).Stop();
                action?.Invoke(param);
            }, disp ?? Dispatcher.CurrentDispatcher);
        }
    }
}
