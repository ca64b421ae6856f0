/*
 * Wraps a System.Threading.Timer as a repeating callback timer that can be paused and resumed
 * without losing its place in the current interval. Start arms the timer with Interval as both the
 * first delay and the period. Pause records when it was paused and disarms the timer. Resume works
 * out how much of the interval was left and re-arms the timer with that remainder as the first
 * delay. Each tick resets the start stamp, so the remainder is always measured from the latest
 * callback.
 */
using System;
using System.Threading;

namespace NORROVIO.ScoreCenter.Common
{
    public class IntervalTimer : IDisposable
    {
        private readonly Timer _timer;
        private DateTime _startTime;
        private DateTime _pauseTime;
        private readonly TimerCallback _callback;
        private bool _isPaused;
        private bool _isStarted;

        public TimeSpan Interval { get; set; }

        public bool IsRunning { get { return _isStarted && !_isPaused; } }
        public bool IsStopped { get { return !_isStarted; } }
        public bool IsPaused { get { return _isPaused; } }

        public IntervalTimer(TimerCallback callback)
        {
            Interval = TimeSpan.Zero;
            _callback = callback;
            // The timer is created disarmed, so nothing fires until Start gives it a due time.
            _timer = new Timer(TimerCallback);
        }

        private void TimerCallback(object state)
        {
            _callback(state);
            // Resetting the stamp after each callback makes the elapsed time in Resume relative to
            // the most recent tick rather than to Start.
            _startTime = DateTime.Now;
        }

        public void Start()
        {
            // A zero interval makes Start do nothing, leaving the flags and the timer as they
            // were.
            if (Interval != TimeSpan.Zero)
            {
                _startTime = DateTime.Now;
                _timer.Change((long)Interval.TotalMilliseconds, (long)Interval.TotalMilliseconds);
                _isStarted = true;
                _isPaused = false;
            }
        }

        public void Stop()
        {
            _isStarted = false;
            _isPaused = false;
            _timer.Change(-1, -1);
        }

        public void Pause()
        {
            if (!_isPaused && _isStarted)
            {
                _pauseTime = DateTime.Now;
                _timer.Change(-1, -1);
                _isPaused = true;
            }
        }

        public void Resume()
        {
            if (_isPaused)
            {
                var elapsed = _pauseTime.Subtract(_startTime);
                var remainder = Interval.Subtract(elapsed);
                var timeTillNextCallback = (long) remainder.TotalMilliseconds;
                // Example: with Interval 1000 ms and a pause 700 ms after the last tick, the first
                // delay is 300 ms; a negative remainder is clamped to 0 so the callback fires at
                // once.
                _timer.Change(timeTillNextCallback < 0 ? 0 : timeTillNextCallback, (long)Interval.TotalMilliseconds);
                // The paused time does not count as elapsed for a later pause.
                _startTime = DateTime.Now.Subtract(elapsed);
                _isPaused = false;
            }
        }

        public void Dispose()
        {
            _timer.Change(-1, -1);
            _timer.Dispose();
        }
    }
}
