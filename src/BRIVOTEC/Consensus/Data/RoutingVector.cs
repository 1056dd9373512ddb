/*
 * Read-only routing snapshot made of a version, a quotient and per-member weights.
 */
using System;
using Common;

namespace BRIVOTEC.Consensus.Data
{
    [ObjectDebugCompact]
    public class RoutingVector
    {
        // major numbering
        public long Quotient { get; }
        public long Version { get; }

        // member index -> (routing cost)
        public long[] Weights { get; }

        public RoutingVector(long version, long quotient, long[] weights)
        {
            Version = version;
            Quotient = quotient;
            // The array is stored as given, so a caller who changes it afterwards changes this
            // vector's Weights.
            Weights = weights;
        }

        /// <summary>
        /// Weights are left out of this text; RoutingVectorDebugMonitor prints them instead.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + "(" + Version + ", " + Quotient + ")";
        }
    }
}
