/*
 * A batch of notification items, with the last sequence number and a terminated flag.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Session
{
	public class SessionNotifyItemCollection
	{
		public long LastSequence;

		public bool Terminated;

		public SessionNotifyItem[] Items;
	}
}
