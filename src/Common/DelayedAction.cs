using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using System.Threading;

namespace NORROVIO.ScoreCenter.Common
{
    /// <summary>
    /// Runs an action once after a delay on a thread-pool thread; the period of -1 ms keeps the
    /// timer from repeating.
    /// </summary>
    public class DelayedAction
    {
        Action _action;
        Timer _timer;

        public DelayedAction(Action action, TimeSpan timeout)
        {
            _action = action;
            // Armed only once the field is set, so a tick can release it.
            _timer = new Timer(OnTimerTick);
            _timer.Change(timeout, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Disarms and releases the timer so a tick that has not fired yet never runs; a tick
        /// already under way still completes.
        /// </summary>
        public void Cancel()
        {
            _timer.Dispose();
        }

        void OnTimerTick(object state)
        {
            _action();
            _timer.Dispose();
        }
    }
}
