/*
 * Builds and describes consensus cycles. GetCandidate scores one node's routing vector against a
 * consensus key, Propose picks candidates from a routing table into a Cycle, and ToDebugString
 * prints one line per candidate. Propose takes candidates in the order the routing table yields
 * them and throws when too few available nodes are found.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus
{
	internal static class ConsensusCycleOperations
	{
		public const int MinimumNumberOfMembers = 3;

		public static string ToDebugString(this ICycle cycle, Func<NetworkAddress, bool> check = null, Func<NetworkAddress, CycleIdentifier> getcycle = null)
		{
			if (check == null)
			{
				check = ((NetworkAddress u) => false);
			}
			if (getcycle == null)
			{
				getcycle = ((NetworkAddress u) => null);
			}
			return string.Join("\n", from c in cycle.Candidates
				select "o) " + c.Address?.ToString() + " " + (check(c.Address) ? "*" : " ") + " " + c.Routing.Version.ToString("G4") + " " + c.Score.ToString("0.000000").PadLeft(20) + " " + c.X.ToString("0.000000").PadLeft(20) + " " + c.Y.ToString("0.000000").PadLeft(20) + " " + c.Angle.ToString("0.00").PadLeft(16) + " " + getcycle(c.Address)?.ToString());
		}

		public static ICycle Propose(IContingentRoutingTable routing, ConsensusKey key, CycleParameters parameters)
		{
			double lastScore = double.MaxValue;
			List<Candidate> candidates = new List<Candidate>();
			HashSet<NetworkAddress> required = new HashSet<NetworkAddress>(parameters.RequiredNodes ?? new NetworkAddress[0]);
			int redundancy = Math.Max(3, parameters.Redundancy);
			HashSet<NetworkAddress> available = new HashSet<NetworkAddress>();
			Func<NetworkAddress, bool> isAvailable = parameters.IsAvailable ?? ((Func<NetworkAddress, bool>)((NetworkAddress a) => true));
			foreach (Candidate candidate in routing.GetCandidates(key))
			{
				// Once enough available nodes are collected, a candidate whose score differs from
				// the last accepted score is kept only if it is required. With redundancy 3, all
				// nodes available and scores 5, 4, 3, 3, 2, the first four are kept because the
				// second 3 ties, and 2 is dropped unless required.
				if (available.Count >= redundancy && candidate.Score != lastScore)
				{
					if (!required.Contains(candidate.Address))
					{
						continue;
					}
				}
				else
				{
					lastScore = candidate.Score;
				}
				// Unavailable candidates are still added but do not count toward redundancy.
				candidates.Add(candidate);
				if (isAvailable(candidate.Address))
				{
					available.Add(candidate.Address);
				}
			}
			if (available.Count < redundancy)
			{
				throw new InsufficientCandidatesException("E3939-01: consensus number of candidates insufficient (" + available.Count + "/" + redundancy + ").");
			}
			return new Cycle(candidates);
		}

		public static Candidate GetCandidate(NetworkAddress address, RoutingVector routing, ConsensusKey key)
		{
			long[] sums = new long[3];
			long[] weights = routing.Weights;
			int count = weights.Length;
			Candidate candidate = new Candidate();
			candidate.Address = address;
			candidate.Routing = routing;
			candidate.Key = key;
			long divisor = routing.Quotient * count;
			for (int i = 0; i < count; i++)
			{
				long weighted = weights[i] * key.Bits[i];
				sums[0] += weighted;
				// With 8 weights, X adds indices 0–3 and subtracts 4–7, while Y subtracts the
				// middle indices 2–5 and adds the outer ones.
				int signX = ((i < count / 2) ? 1 : (-1));
				sums[1] += signX * weighted;
				int signY = ((count / 4 <= i && i < 3 * count / 4) ? (-1) : 1);
				sums[2] += signY * weighted;
			}
			candidate.Score = 1.0 * sums[0] / divisor;
			candidate.X = 1.0 * sums[1] / divisor;
			candidate.Y = 1.0 * sums[2] / divisor;
			candidate.Angle = ComputeAngle(candidate.X, candidate.Y);
			return candidate;
		}

		private static double ComputeAngle(double x, double y)
		{
			// Atan2 gives a value in (-π, π], so the angle lies in (0, 360] degrees, shifted by
			// 180: the point (1, 0) maps to 180 and (-1, 0) maps to 360.
			return 360.0 * (Math.PI + Math.Atan2(y, x)) / (Math.PI * 2.0);
		}
	}
}
