using System;

namespace Common
{
    /// <summary>
    /// The current UTC time, made unique: each call returns a later time than the one before,
    /// one tick later when the clock has not moved on.
    /// </summary>
    public static class UniqueTimeSource
    {
        private static readonly object _syncroot = new object();
        private static long _last;

        public static DateTime GetUniqueTime()
        {
            lock (_syncroot)
            {
                _last = Math.Max(DateTime.UtcNow.Ticks, _last + 1);
                return new DateTime(_last, DateTimeKind.Utc);
            }
        }
    }
}
