/*
 * Gets a chain's stream protection from its anchor. LoadSecurity runs an AnchorSecurityCommand for
 * the actor, anchor and catalog, then queues the extracted protection as a ProtectionApplyEvent.
 */
using CommonIO = System.IO;
using Common;
using QUASADEX.Commands.Catalog;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Security.Interfaces;

namespace QUASADEX.Catalog.Chain
{
	internal class DefaultProtectedChainHandle
		: DefaultChainHandle
	{
		//

		public DefaultProtectedChainHandle(
			IPrincipalHandle	actor,
			byte[]				anchor
			)
			: base(
					actor,
					anchor
				)
		{ }

		//

		public override string ToString()
		{
			return "Chain(" + Anchor.To7String() + ")";
		}

		protected override void LoadSecurity()
		{
			ISecurityHandle sc;

			var acmd = new AnchorSecurityCommand
			{
				Actor = Actor,
				Anchor = Anchor,
				Catalog = Catalog,
			};

			Target.ExecuteExtract(
				acmd,
				out sc
			);

			var p = sc
				.GetProtection(null);

			// This is queued from ValidateAnchor before that method queues its
			// AnchorValidatedEvent.
			QueueEvent(
				new ProtectionApplyEvent(p)
				);
		}
	}
}
