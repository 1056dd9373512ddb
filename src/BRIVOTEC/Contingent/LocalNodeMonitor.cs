/*
 * Drives the local node's own state machine through injection, meshing, recovery and join. Each
 * method moves it one step only from the expected previous state and otherwise does nothing.
 * StartInjection and CompleteMeshing report through their return value whether the step happened.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Consensus.Abstract;

namespace BRIVOTEC.Contingent
{
	internal class LocalNodeMonitor : ContingentNodeMonitor, ILocalContingentNode, IContingentNodeMonitor
	{
		public override bool IsLocal => true;

		public LocalNodeMonitor(ContingentMonitor monitor, NetworkAddress address) : base(monitor, address, GuardDisposition.Self)
		{
		}

		public bool StartInjection()
		{
			if (base.State is Connected)
			{
				SetState(new InjectionReady());
				return true;
			}
			return false;
		}

		public override void StartMeshing()
		{
			lock (_syncroot)
			{
				if (base.State is InjectionReady)
				{
					SetState(new MeshingReady());
				}
			}
		}

		/// <summary>
		/// Leaves InjectionReady for MeshingWait, an alternative to StartMeshing, which leads to
		/// MeshingReady instead.
		/// </summary>
		public bool CompleteMeshing()
		{
			bool result = false;
			if (base.State is InjectionReady)
			{
				SetState(new MeshingWait());
				result = true;
			}
			return result;
		}

		public override void StartRecovery()
		{
			lock (_syncroot)
			{
				if (base.State is MeshingReady)
				{
					SetState(new RecoveryReady());
				}
			}
		}

		public override void StartJoin()
		{
			lock (_syncroot)
			{
				if (base.State is RecoveryReady)
				{
					SetState(new JoinReady());
				}
			}
		}
	}
}
