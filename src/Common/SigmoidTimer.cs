using System;

namespace Common
{
    /// <summary>
    /// Retry delay that follows an S-curve over the consecutive failures: it stays near
    /// MinimumDelay for the first failures, then climbs fast and levels off at MaximumDelay. A
    /// success drops it back to MinimumDelay.
    /// </summary>
    public class SigmoidTimer
    {
        /// <summary>
        /// Number of consecutive failures at which the delay is halfway between minimum and maximum.
        /// </summary>
        private const double Midpoint = 5;

        private int _successes;
        private int _failures;
        private int _consecutivefailures;

        /// <summary>Seconds.</summary>
        public double MinimumDelay { get; set; } = 1;

        /// <summary>Seconds.</summary>
        public double MaximumDelay { get; set; } = 60;

        /// <summary>
        /// Current delay in seconds.
        /// </summary>
        public double Timeout
        {
            get
            {
                lock (this)
                {
                    if (_consecutivefailures == 0)
                        return MinimumDelay;
                    return MinimumDelay + (MaximumDelay - MinimumDelay) / (1 + Math.Exp(Midpoint - _consecutivefailures));
                }
            }
        }

        /// <summary>
        /// Share of successes among the reports since the last reset, 1 before any report.
        /// </summary>
        public double SuccessRate
        {
            get
            {
                lock (this)
                    return (_successes + _failures) == 0 ? 1 : (double)_successes / (_successes + _failures);
            }
        }

        public void Report(bool success)
        {
            lock (this)
            {
                if (success)
                {
                    _successes++;
                    _consecutivefailures = 0;
                }
                else
                {
                    _failures++;
                    _consecutivefailures++;
                }
            }
        }

        public void Reset()
        {
            lock (this)
                _successes = _failures = _consecutivefailures = 0;
        }
    }
}
