/*
 * Decides, on each call to ComputeActions, which step each guard of a contingent should take next,
 * and triggers that step on the guard and on the local node. Guards are copied once from the
 * node's contingent. Indexes holds the positions still in play during a pass, and SSVS holds a
 * snapshot of each guard's state view at the same positions. Stages run in a fixed order from
 * timeouts through connect, injection, meshing, recovery, join and operational, and a guard
 * dropped by one stage is skipped by the later ones. The readiness checks use >= and <=, so they
 * depend on the declared order of ContingentNodeState.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Common;

using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Contingent
{
	public class ContingentAssessor
	{
		public IContingentNodeMonitor[] Guards { get; }

		/// <summary>
		/// Positions into Guards and SSVS that are still eligible in the current ComputeActions
		/// pass; reset to every position at the start of each pass.
		/// </summary>
		private List<int> Indexes { get; set; }
		/// <summary>
		/// Parallel to Guards: SSVS[i] is the copy of Guards[i].SSV taken at the start of the
		/// current stage.
		/// </summary>
		private ContingentGuardState[] SSVS { get; set; } // Self-state views

		public BRIVOTEC.Consensus.ConsensusNode Node { get; }

		public ContingentAssessor(BRIVOTEC.Consensus.ConsensusNode node)
		{
			this.Node = node;
			this.Guards = this.Node.Contingent.Nodes.ToArray();
		}

		public override string ToString()
		{
			return this.GetType().Name + "(" + this.Node.NetworkName + ")";
		}

		public void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (condition == true)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}
		/// <summary>
		/// Always logs at Debug level; the public overload lets callers gate logging on a
		/// condition.
		/// </summary>
		private void Trace(string message, params object[] data)
		{
			this.Trace(condition: true, severity: LogSeverity.Debug, message, data);
		}

		/// <summary>
		/// Builds one line per remaining index: the name padded to 12 characters, then the flag
		/// pairs L/M (local, member), [ ] (service status received, requested), &lt; &gt;
		/// (certificate issued, received) and ( ) (meshing response, request received), then the
		/// state padded to 16. It reads SSVS, so it must be called after a snapshot has been taken.
		/// </summary>
		private string ToDebugString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append("D5234-04: contingent node " + this.Node.NetworkName + " assessment guard state matrix:");

			foreach (int I in Indexes)
			{
				ContingentGuardState S = SSVS[I];
				IContingentNodeMonitor G = Guards[I];

				builder.AppendLine();

				builder.Append(G.Address.NetworkName.PadRight(12));

				builder.Append(" ");

				builder.Append(S.IsLocal ? "L" : " ");
				builder.Append(S.IsMember ? "M" : " ");

				builder.Append(" ");

				builder.Append(S.ServiceStatusReceived ? "[" : " ");
				builder.Append(S.ServiceStatusRequested ? "]" : " ");

				builder.Append(S.CertificateIssued ? "<" : " ");
				builder.Append(S.CertificateReceived ? ">" : " ");

				builder.Append(S.MeshingResponseReceived ? "(" : " ");
				builder.Append(S.MeshingRequestReceived ? ")" : " ");

				builder.Append(" " + S.LS.ToString().PadRight(16));
			}

			return builder.ToString();
		}

		public void ComputeActions()
		{
			if (this.Guards.Length < 2)
			{
				// The current implementation requires at minimum two contingent nodes to function.
				return;
			}

			string s1 = null;

			this.Indexes = Enumerable.Range(0, this.Guards.Length).ToList();

			// Stages run in this order within one pass, and the loop stops as soon as Indexes is
			// empty, for example when stage 2 has told every guard to start connecting.
			foreach (int stage in Enumerable.Range(1, 7))
			{
				// Snapshots are rebuilt at the start of every stage; Indexes is built once, so
				// removals made by one stage carry into the next.
				this.SSVS = this.Guards.Select(g => g.SSV).ToArray();

				// Only the first stage's snapshot is rendered here, so s1 shows the states as the
				// pass found them.
				s1 = s1 ?? this.ToDebugString();

				switch (stage)
				{
					case 1: this.FailTimeouted(); break;
					case 2: this.InitiateConnect(); break;
					case 3: this.StartInjection(); break;
					case 4: this.StartMeshing(); break;
					case 5: this.StartRecovery(); break;
					case 6: this.StartJoin(); break;
					case 7: this.StartOperational(); break;
				}

				if (this.Indexes.Any() == false)
				{
					break;
				}
			}

			string s2 = this.ToDebugString();
		}

		private void InitiateConnect()
		{
			// Iterates over a copy because guards are removed from Indexes inside the loop. A
			// concluded guard stays eligible for later stages, while a guard told to start
			// connecting is dropped for the rest of this pass.
			foreach (int i in this.Indexes.ToList())
			{
				if (this.ShouldConcludeConnect(i) == true)
				{
					this.Guards[i].ConnectConclude();
				}
				else if (this.ShouldInitiateConnection(i) == true)
				{
					this.Guards[i].ConnectStart();
					this.Indexes.Remove(i);
				}
			}
		}

		private bool ShouldInitiateConnection(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS < ContingentNodeState.Connecting;
		}

		private bool ShouldConcludeConnect(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			// Both service status flags are needed. With only one of them set, a Connecting guard
			// is neither concluded nor restarted, because Connecting is not below Connecting.
			return LSR.LS == ContingentNodeState.Connecting && LSR.ServiceStatusReceived == true && LSR.ServiceStatusRequested == true;
		}

		/// <summary>
		/// A timed-out Unreachable guard gets a fresh connect attempt; any other timed-out state is
		/// reported failed and dropped from this pass.
		/// </summary>
		private void FailTimeouted()
		{
			foreach (int i in this.Indexes.ToList())
			{
				ContingentGuardState LSR = this.SSVS[i];

				// A timed-out Unreachable guard is not removed from Indexes, so the later stages
				// of this pass still consider it.
				if (LSR.IsTimedOut == true)
				{
					switch (LSR.LS)
					{
						case ContingentNodeState.Unreachable:
							{
								this.Guards[i].ConnectStart();
								break;
							}

						default:
							{
								this.Guards[i].ReportFailed(new TimeoutException("E5233-10: timeout out in state " + this.Guards[i].DebugState + "."));
								this.Indexes.Remove(i);
								break;
							}
					}
				}
			}
		}

		private void StartInjection()
		{
			// A single remaining guard below Connected blocks injection for all of them. The local
			// node starts first, then each remote connected guard without a certificate is asked.
			// A guard leaves the pass only if InjectionRequest returns true, so one that returns
			// false is considered again on the next pass.
			if (this.Indexes.All(IsReadyForInjection) == true)
			{
				this.Node.Self.StartInjection();

				foreach (int i in this.Indexes.Where(ShouldSendInjectionRequest).ToList())
				{
					if (this.Guards[i].InjectionRequest() == true)
					{
						this.Indexes.Remove(i);
					}
				}
			}
		}

		private bool IsReadyForInjection(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS >= ContingentNodeState.Connected;
		}

		private bool ShouldSendInjectionRequest(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.IsLocal == false && LSR.IsConnected == true && LSR.CertificateReceived == false;
		}

		private void StartMeshing()
		{
			// Unreachable guards do not block meshing, but only guards between Certified
			// and Operational count toward the minimum, which the manifest fixes at three.
			if (this.Indexes.All(IsReadyForMeshing) == true)
			{
				// Example: three remaining guards, two Certified and one flagged unreachable with
				// a state below Certified, pass the check above but count only two. Nothing starts
				// until a third guard is Certified.
				if (this.Node.Manifest.MinimumNumberOfNodes <= this.Indexes.Count(IsCountedforMeshing))
				{
					this.Node.Self.StartMeshing();

					// Only remote guards that are exactly Certified are told to mesh; the local
					// node was started just above.
					foreach (int i in this.Indexes.Where(ShouldStartMeshing))
					{
						this.Guards[i].StartMeshing();
					}
				}
			}
		}

		private bool IsReadyForMeshing(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS >= ContingentNodeState.Certified || LSR.IsUnreachable == true;
		}
		private bool IsCountedforMeshing(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS >= ContingentNodeState.Certified && LSR.LS <= ContingentNodeState.Operational;
		}

		private bool ShouldStartMeshing(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.IsLocal == false && LSR.LS == ContingentNodeState.Certified;
		}

		private void StartRecovery()
		{
			if (this.Indexes.All(IsReadyForRecovery) == true)
			{
				// This count uses the same predicate as the readiness check, so unreachable guards
				// do count here. Two Meshed members plus one unreachable guard reach three, and
				// recovery starts.
				if (this.Node.Manifest.MinimumNumberOfNodes <= this.Indexes.Count(IsReadyForRecovery))
				{
					this.Node.Self.StartRecovery();

					foreach (int i in this.Indexes.Where(ShouldStartRecovery))
					{
						this.Guards[i].StartRecovery();
					}
				}
			}
		}

		private bool IsReadyForRecovery(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			// Recovering is excluded so a recovery already under way does not satisfy readiness
			// again.
			return (LSR.LS >= ContingentNodeState.Meshed && LSR.LS != ContingentNodeState.Recovering && LSR.IsMember) || LSR.IsUnreachable == true;
		}

		/// <summary>
		/// A remote guard that is Meshed but not a member gets no call. It also fails
		/// IsReadyForRecovery, so it blocks the whole stage.
		/// </summary>
		private bool ShouldStartRecovery(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS == ContingentNodeState.Meshed && LSR.IsMember == true && LSR.IsLocal == false;
		}

		private void StartJoin()
		{
			// There is no minimum count here, and unreachable guards are not exempt: every
			// remaining guard must be at least Recovered.
			if (this.Indexes.All(IsReadyForJoin) == true)
			{
				this.Node.Self.StartJoin();

				foreach (int i in this.Indexes.Where(ShouldStartJoin))
				{
					this.Guards[i].StartJoin();
				}
			}
		}

		private bool IsReadyForJoin(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS >= ContingentNodeState.Recovered;
		}

		private bool ShouldStartJoin(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS == ContingentNodeState.Recovered && LSR.IsLocal == false;
		}

		private void StartOperational()
		{
			// Remote Joined guards are set operational before the local node, which reverses the
			// order used by the other stages, where the local node is called first.
			if (this.Indexes.All(IsReadyForOperations) == true)
			{
				foreach (int i in this.Indexes.Where(ShouldSetOperational))
				{
					this.Guards[i].SetOperational();
				}

				this.Node.Self.SetOperational();
			}
		}

		private bool IsReadyForOperations(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS >= ContingentNodeState.Joined;
		}

		private bool ShouldSetOperational(int index)
		{
			ContingentGuardState LSR = this.SSVS[index];

			return LSR.LS == ContingentNodeState.Joined && LSR.IsLocal == false;
		}
	}
}
