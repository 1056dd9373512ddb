using System;

namespace Cube.Statistics
{
    /// <summary>
    /// Maintains a running bit statistics, yielding arithmetic mean.
    /// </summary>
    public struct BitStatistics
    {
        /// <summary>
        /// Returns total number of values observed.
        /// </summary>
        public Int64 Count => _n;

        /// <summary>
        /// Returns sum of all values observed.
        /// </summary>
        public Int64 Sum => _sum;

        /// <summary>
        /// Returns arithmetic mean of all values observed.
        /// </summary>
        public double Mean => (_n > 0) ? 1.0 * _sum / _n : 0.0;

        /// <summary>
        /// Inserts bit-value into statistics.
        /// </summary>
        /// <param name="wbit">Bit value to insert.</param>
        public void Insert(int wbit)
        {
            // Every call is counted, whatever the value; the mean is a bit ratio only if callers
            // pass 0 or 1. For example, inserting 1, 0, 1 gives Count 3, Sum 2 and Mean 0.667.
            _n ++;
            _sum += wbit;
        }

        /// <summary>
        /// Reverts observation of bit value from statistics.
        /// </summary>
        /// <param name="wbit">Bit value to remove.</param>
        public void Delete(int wbit)
        {
            // Deleting from an empty statistic is ignored, so Count never goes below zero.
            if (_n > 0) {
                _sum -= wbit;
                _n --;
        }   }

        // Sample count, sum
        private int _n;
        /// <summary>
        /// The counters are int while Count and Sum expose Int64, so the range is still limited to
        /// int.
        /// </summary>
        private int _sum;
    }
}
