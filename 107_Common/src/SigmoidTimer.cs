using System;

namespace Common
{
    /// <summary>
    /// A retry delay that grows along a sigmoid with the number of failures in a row: from
    /// MinimumDelay after a success to MaximumDelay after many failures, steepest around the fifth.
    /// It also keeps a success rate that weighs recent reports most.
    /// </summary>
    public class SigmoidTimer
    {
        private const double Midpoint = 5;
        private const double Weight = 0.25;
        private int _failures;

        /// <summary>
        /// Seconds; 1 unless set.
        /// </summary>
        public double MinimumDelay { get; set; } = 1;

        /// <summary>
        /// Seconds; 60 unless set.
        /// </summary>
        public double MaximumDelay { get; set; } = 60;

        /// <summary>
        /// From 0 to 1; 1 before any report.
        /// </summary>
        public double SuccessRate { get; private set; } = 1;

        /// <summary>
        /// The delay in seconds for the failures reported in a row.
        /// </summary>
        public double Timeout
        {
            get
            {
                double s0 = Sigmoid(0), f = (Sigmoid(_failures) - s0) / (1 - s0);
                return MinimumDelay + (MaximumDelay - MinimumDelay) * f;
            }
        }

        public void Report(bool success)
        {
            _failures = success ? 0 : _failures + 1;
            SuccessRate = SuccessRate * (1 - Weight) + (success ? Weight : 0);
        }

        public void Reset()
        {
            _failures = 0;
            SuccessRate = 1;
        }

        private static double Sigmoid(int n) => 1 / (1 + Math.Exp(Midpoint - n));
    }
}
