using System;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides a safe time factory.
    /// </summary>
    public static class TimestampFactory
    {
        private static DateTime _last;
        private static object _lock = new object();

        /// <summary>
        /// Create the next guaranteed timestamp for this machine.
        /// </summary>
        /// <returns>Returns the timestamp time.</returns>
        public static DateTime GetNextTimestamp()
        {
            DateTime lastcurrent;
            lock (_lock)
            {
                // Steps one tick past the last issued value, so two calls inside the same clock
                // tick, or after the clock goes back, still return strictly increasing times.
                for (lastcurrent = DateTime.UtcNow; lastcurrent <= _last; lastcurrent = lastcurrent.AddTicks(1)) ;
                _last = lastcurrent;
            }
            return lastcurrent;
        }
    }
}
