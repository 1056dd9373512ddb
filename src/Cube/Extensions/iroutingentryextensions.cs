using System;
using System.Linq;
using Cube.Consensus;
using Cube.Interface.Consensus;

namespace Cube.Extensions
{
    /* ---------------------------------------------------------------------- */
    ///
    /// IRoutingEntryExtensions
    ///
    /// <summary>
    /// Extends IRoutingEntry.
    /// </summary>
    ///
    /* ---------------------------------------------------------------------- */
    public static class IRoutingEntryExtensions
    {
        public static double CalculateScore(this IRoutingEntry entry, Vector v)
        {
            double l = 0;
            double s = 0;
          double nw;

          Vector nv;
          // A cached routing vector skips rebuilding weights as BitWeights divided by
          // NumberOfKeys.
          if (entry is IRoutingSelectorCache irscache) {
            nv = irscache.RoutingVector;
          } else {
            nv = new Vector(entry.BitWeights.Select(e => (double)e / (double)entry.NumberOfKeys)); 
          }

            // Only the shared prefix is compared; extra components on either side are ignored.
            int len = Math.Min(nv.Length, v.Length);
            for (int i = 0; i < len; i++)            {
              nw = nv[i];
                s += nw * v[i];
                l += nw * nw;
            }
            // Divides by the entry vector's norm only, so the result scales with |v|; a zero entry
            // vector gives NaN.
            s /= Math.Sqrt(l);
            return s;
        }

        /* --------------------------------------------------------------------- */
        ///
        /// GetSelector
        ///
        /// <summary>
        /// Gets the routing vector from the specified entry.
        /// </summary>
        ///
        /* --------------------------------------------------------------------- */
        public static Vector GetSelector(this IRoutingEntry entry)
        {
            if (entry is IRoutingSelectorCache cache) {
                return cache.RoutingVector;
            }
            // Each weight is divided by NumberOfKeys; for example, weight 3 over 12 keys gives
            // 0.25.
            return new Vector(entry.BitWeights.Select(e => (double)e / (double)entry.NumberOfKeys).ToArray());
        }

        /* --------------------------------------------------------------------- */
        ///
        /// CalculateAngle
        ///
        /// <summary>
        /// Extends IRoutingEntry by adding a method which calculates a shortest
        /// angle score.
        /// </summary>
        ///
        /// <remarks>
        /// We extend the normal IRoutingEntry method CalculateScore with a new
        /// method which takes a Vector as argument (a function of a message
        /// and availability) as argument.  This Vector corresponds to a
        /// routing vector of half bitness.  The vector is interpreted as the
        /// starting point of an angle of a 4-bit length, together with its
        /// immediate neighbours.  This makes RP algorithms both more local and
        /// more stable, ensuring that there will always be a non-changing set
        /// of local nodes corresponding to some k number of bits, where k is
        /// the bitness of the network.
        /// </remarks>
        ///
        /* --------------------------------------------------------------------- */
        public static double CalculateAngle(this IRoutingEntry entry, Vector v)
        {
            int bitness = v.Length;
            // The quarter split below needs bitness divisible by 4; for example, 8 gives 4
            // positive and 4 negative entries.
            if (bitness % 4 != 0)
                throw new ArgumentException("bitness must be divisible by 4.");

            double[] firsthalf = new double[bitness];
            double[] secondhalf = new double[bitness];
            for (int i = 0; i < bitness; i++)
            {
                var c = v[i];
                firsthalf[i] = (i < bitness / 2) ? c : -c;
                // For bitness 8, firsthalf signs are ++++----, secondhalf ++----++; the two are
                // orthogonal reference axes.
                secondhalf[i] = (bitness / 4 <= i && i < 3 * (bitness / 4)) ? -c : c;
            }
            Vector v1 = new Vector(firsthalf).Normalize();
            Vector v2 = new Vector(secondhalf).Normalize();
            Vector s = GetSelector(entry);
            double p1 = s.ScalarProduct(v1);
            double p2 = s.ScalarProduct(v2);
            // Atan2 gives an angle in (-π, π]; adding π shifts it into (0, 2π].
            double theta = Math.Atan2(p2, p1);
            return theta + Math.PI;
        }

        /* ------------------------------------------------------------------ */
        /// CreateCandidate
        ///
        /// <summary>
        /// Create a Candidate from a RoutingEntry, calculating a routing
        /// distance toward the specified vector.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static Cube.Consensus.Routing.Candidate CreateCandidate(this IRoutingEntry entry, Vector v)
        {
            // The candidate carries both the projection score and the angle score for the same
            // vector.
            return new Cube.Consensus.Routing.Candidate(entry,
                new Score(entry, v),
                new Score(entry.Address, entry.CalculateAngle(v)),                
                entry is INodeWithKeySet);
        }
    }
}
