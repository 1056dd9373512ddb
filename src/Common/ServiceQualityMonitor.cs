using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Judges a service by the outcomes reported for it: its availability is a success rate that
    /// weighs recent reports most, and it counts as available while that rate is at least one half.
    /// The last errors are kept.
    /// </summary>
    public class ServiceQualityMonitor
    {
        private const double Weight = 0.25;
        private const int MaximumErrors = 10;
        private readonly Queue<Exception> _errors = new Queue<Exception>();

        public double Availability { get; private set; } = 1;

        public bool IsAvailable => 0.5 <= Availability;

        public IEnumerable<Exception> Errors
        {
            get { lock (_errors) return _errors.ToList(); }
        }

        /// <summary>
        /// Reports an outcome; a null error is a success.
        /// </summary>
        /// <returns>True when the service became available or unavailable by it.</returns>
        public bool Report(Exception error)
        {
            lock (_errors)
            {
                var was = IsAvailable;
                Availability = Availability * (1 - Weight) + (error == null ? Weight : 0);
                if (error != null)
                {
                    _errors.Enqueue(error);
                    if (_errors.Count > MaximumErrors)
                        _errors.Dequeue();
                }
                return was != IsAvailable;
            }
        }
    }
}
