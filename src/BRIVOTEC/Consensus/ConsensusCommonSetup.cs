/*
 * Registers the consensus message types with the shared message type registry, each mapped to the
 * same contingent serializer. The call is idempotent: a flag guarded by a lock makes only the
 * first call perform the twelve registrations, and later or concurrent callers return without
 * touching the registry.
 */
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network.Logical;

namespace BRIVOTEC.Consensus
{
	public static class ConsensusCommonSetup
	{
		private static readonly object _syncroot = new object();

		private static bool _weremessagetypesregistered;

		public static void RegisterMessageTypes()
		{
			lock (_syncroot)
			{
				if (!_weremessagetypesregistered)
				{
					// The flag is set inside the lock, so a caller that was blocked on the lock
					// sees true once it enters and skips the whole block.
					_weremessagetypesregistered = true;
					MessageTypeRegistry instance = MessageTypeRegistry.Instance;
					instance.Register(typeof(InsertRequest), typeof(ContingentMessageSerializer));
					instance.Register(typeof(MasterMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(QueryMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(AttachMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(QuotaControlMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(StatusMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(CertificateMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(FailureMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(SynchronizeMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(CongregateMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(SubscribeMessage), typeof(ContingentMessageSerializer));
					instance.Register(typeof(NotificationMessage), typeof(ContingentMessageSerializer));
				}
			}
		}
	}
}
