using System;
using System.Diagnostics;

namespace Cube.Statistics
{
    /// <summary>
    /// A single-pass incremental algorithm for computing sample mean, variance and extreme values.
    /// </summary>
    /// <remarks>
    /// Here, bounds NaN represent undefined values.
    /// </remarks>
    public class DoubleStatistics
    {
        /// <summary>
        /// Count of double values observed.
        /// </summary>
        public int Count => _n;

        /// <summary>
        /// Number-weight average of values observed.
        /// </summary>
        public double Mean => _m1;

        /// <summary>
        /// Returns sample variance of values observed.
        /// </summary>
        public double Variance => (_n <= 1) ? 0.0 : _m2 / (_n - 1.0);

        /// <summary>
        /// Returns minimum of values observed.
        /// </summary>
        public double Minimum => _l0;

        /// <summary>
        /// Returns maximum of values observed.
        /// </summary>
        public double Maximum => _l1;

        /// <summary>
        /// Initializes instance with undefined bounds.
        /// </summary>
        public DoubleStatistics()
        {
            _l0 = Double.NaN;
            _l1 = Double.NaN;
        }

        /// <summary>
        /// Adds value to populate statistics:
        /// </summary>
        /// <param name="v">Floating point value to insert.</param>
        /// <remarks>
        /// NaN values are not supported. Values are normalized to zero,
        /// if they are negative zero.
        /// </remarks>
        public void Insert(double v)
        {
            // NaN would poison the mean and variance and would also collide with NaN used as the
            // "undefined" marker for the bounds.
            if (Double.IsNaN(v)) throw new ArgumentException("E2139-22: numeric argument required.");

            // Normalize negative-zero number.
            if (v == -0.0) {
                // -0.0 == 0.0 is true, so this also matches +0.0; the assignment only makes the
                // sign of zero uniform for Min and Max.
                v = 0.0;
            }

            // Update number-weighted average and standard deviation.
            _n ++;
            Debug.Assert(_n > 0);
            // Welford update: dv uses the old mean, and the second factor uses the new mean. For
            // example, inserting 2 and then 4 gives mean 3, _m2 2 and variance 2.
            var dv = v - _m1;
            _m1 += dv / _n;
            _m2 += dv * (v - _m1);
            Debug.Assert(!Double.IsNaN(_m1));

            // The first value sets both bounds, because Math.Min and Math.Max with NaN would
            // return NaN.
            _l0 = Double.IsNaN(_l0) ? v : Math.Min(_l0, v);
            _l1 = Double.IsNaN(_l1) ? v : Math.Max(_l1, v);
        }

        /// <summary>
        /// Reverts insert of given floating point value.
        /// </summary>
        /// <param name="v">Floating point value to remove.</param>
        /// <remarks>
        /// Extreme values are not removed. Use with caution.
        /// </remarks>
        public void Delete(double v)
        {
            if (_n > 0) {
                _n --;
                // This reverses the Welford step and is exact only if v was inserted earlier.
                // Minimum and Maximum keep their old values.
                if (_n > 0) {
                    var dv = v - _m1;
                    _m1 -= dv / _n;
                    _m2 -= dv * (v - _m1);
                    Debug.Assert(!Double.IsNaN(_m1));
                }
                else { _m2 = _m1 = 0.0; }
            }
            else { _m2 = _m1 = 0.0; }
        }

        // Sample count
        private int _n;

        // Souce: Wikipedia
        // On-line algorithm
        // https://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#Online_algorithm
        // Article as of 6 October 2019.

        // Estimator states for mean, variance and extremums.
        private double _m1;
        private double _m2;
        private double _l0;   // Undefined, if NaN.
        private double _l1;   // Undefined, if NaN.
    }
}
