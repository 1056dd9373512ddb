using System;
using System.Collections.Generic;
using System.Threading;

namespace Common
{
    /// <summary>
    /// One-shot timeouts by key: setting a key again replaces its pending timeout, and a
    /// cancelled or replaced timeout never calls back.
    /// </summary>
    public class TimerScheduler : IDisposable
    {
        private static readonly Lazy<TimerScheduler> _instance = new Lazy<TimerScheduler>(() => new TimerScheduler());

        private readonly Dictionary<object, Timer> _timers = new Dictionary<object, Timer>();

        public static TimerScheduler Instance => _instance.Value;

        /// <summary>
        /// Calls back once after timeout seconds.
        /// </summary>
        public void SetTimeout(object key, double timeout, Action callback)
        {
            lock (_timers)
            {
                CancelTimeout(key);
                Timer timer = null;
                timer = new Timer(_ => Elapsed(key, timer, callback));
                _timers.Add(key, timer);
                timer.Change((long)(Math.Max(0, timeout) * 1000), Timeout.Infinite);
            }
        }

        /// <summary>
        /// True when a pending timeout was cancelled.
        /// </summary>
        public bool CancelTimeout(object key)
        {
            lock (_timers)
            {
                if (!_timers.TryGetValue(key, out var timer))
                    return false;
                _timers.Remove(key);
                timer.Dispose();
                return true;
            }
        }

        public void Dispose()
        {
            lock (_timers)
            {
                foreach (var timer in _timers.Values)
                    timer.Dispose();
                _timers.Clear();
            }
        }

        private void Elapsed(object key, Timer timer, Action callback)
        {
            lock (_timers)
            {
                if (!_timers.TryGetValue(key, out var current) || current != timer)
                    return;
                _timers.Remove(key);
            }
            timer.Dispose();
            callback();
        }
    }
}
