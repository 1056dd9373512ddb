/*
 * Mirrors a remote node's progress for the monitor, moving its state one step only when the
 * expected previous state holds. Unexpected recovery or join calls are reported, while a meshing
 * call in the wrong state is silently ignored.
 */
using BRIVOTEC.Network;

namespace BRIVOTEC.Contingent
{
	internal class RemoteNodeMonitor : ContingentNodeMonitor
	{
		public override bool IsLocal => false;

		public RemoteNodeMonitor(ContingentMonitor monitor, NetworkAddress address, GuardDisposition disposition) : base(monitor, address, disposition)
		{
		}

		public override void StartMeshing()
		{
			lock (_syncroot)
			{
				if (base.State is InjectionReady)
				{
					SetState(new MeshingWait());
				}
			}
		}

		public override void StartRecovery()
		{
			lock (_syncroot)
			{
				if (base.State is MeshingReady)
				{
					// The remote node's own state, compared as a number, decides between waiting
					// for recovery and being ready for it.
					if ((int)NodeStateRemote == 200)
					{
						SetState(new RecoveryWait());
					}
					else
					{
						SetState(new RecoveryReady());
					}
				}
				else
				{
					ReportUnhandledCall("StartRecovery");
				}
			}
		}

		public override void StartJoin()
		{
			lock (_syncroot)
			{
				if (base.State is RecoveryReady)
				{
					SetState(new JoinWait());
				}
				else
				{
					ReportUnhandledCall("StartJoin");
				}
			}
		}
	}
}
