/*
 * Tracks two smoothed rates in events per second: one for reported completions and one for granted
 * schedule slots. Each new sample is the inverse of the seconds since the previous event, blended
 * 0.3 new to 0.7 old. The first event of each kind only sets the starting time, with a rate of 0.
 */
using System;

namespace BRIVOTEC.Consensus.Statistics
{
    public class RateComputer
    {
        // Exponentially weighted moving average rate computation with an de-emphasis factor of 70%

        public const double SmoothingFactor = 0.3;

        DateTime _lastm;
        DateTime _lasts;

        double _ratem;
        double _rates;

        public double TargetRate { get; set; }

        public double ScheduledRate => _rates;

        public double CurrentRate => _ratem;

        private readonly object _syncroot = new object();

        public RateComputer()
        {
        }

        public void Report()
        {
            double dt;
            DateTime now;

            lock(_syncroot)
            {
                now = DateTime.UtcNow;
                if(default(DateTime) != _lastm)
                {
                    dt = (now - _lastm).TotalSeconds;
                    _ratem = ComputeRate(_ratem, 1.0 / dt);
                }
                else
                {
                    _ratem = 0;
                }
            }

            _lastm = now;
        }

        private double ComputeRate(double previous, double newrate)
        {
            return SmoothingFactor * newrate + (1.0 - SmoothingFactor) * previous;
        }

        /// <summary>
        /// Grants a slot only when the blended rate would stay below TargetRate, and only then
        /// commits the new rate and time. Refused calls leave the state untouched, so the gap keeps
        /// growing until a slot fits. For example, with a previous rate of 2 and 0.25 s since the
        /// last grant, the candidate is 0.3*4+0.7*2 = 2.6, which a target of 2.5 refuses. The first
        /// call grants only if TargetRate is positive.
        /// </summary>
        public bool Schedule()
        {
            double dt;
            DateTime now;
            var result = false;

            lock(_syncroot)
            {
                now = DateTime.UtcNow;

                double r;
                if(default(DateTime) != _lasts)
                {
                    dt = (now - _lasts).TotalSeconds;
                    r = ComputeRate(_rates, 1.0 / dt);
                }
                else
                {
                    r = 0;
                }

                if(r < TargetRate)
                {
                    _rates = r;
                    result = true;
                    _lasts = now;
                }
            }

            return result;
        }
    }
}
