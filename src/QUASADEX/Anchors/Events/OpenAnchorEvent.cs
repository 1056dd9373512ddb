/*
 * Carries a request to open an anchor for an actor against a storage as a waitable event, with a
 * mutable Result field for the resulting security handle.
 */
using QUASADEX.Interfaces;
using System;

namespace QUASADEX.Anchors.Events
{
	internal class OpenAnchorEvent : Common.WaitableEvent
	{
		public readonly ICubeStorage Storage;
		public readonly IPrincipalHandle Actor;
		public readonly Byte[] Anchor;
		public ISecurityHandle Result;

		public OpenAnchorEvent(Byte[] anchor, IPrincipalHandle actor, ICubeStorage storage)
		{
			// All three arguments are required; the exceptions carry no parameter name.
			if (storage == null)
			{
				throw new ArgumentNullException();
			}

			if (actor == null)
			{
				throw new ArgumentNullException();
			}

			if (anchor == null)
			{
				throw new ArgumentNullException();
			}

			Storage = storage;
			Actor = actor;
			Anchor = anchor;
		}
	}
}
