using QUASADEX.Attributes;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Announces a router and all of its adapters in one message; field tags 1 and 2 fix the
	/// serialized layout and must not be renumbered.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.RouterAnnouncementMessage)]
	public class RouterAnnouncementMessage
		{
		/// <summary>
		/// Accesses the identifier or  the source router.
		/// </summary>
		[SerializationSyntax(1)]
		public BinaryIdentifier RouterID;

		/// <summary>
		/// Accesses the network endpoint descriptors of the source router.
		/// </summary>
		[SerializationSyntax(2)]
		public RouterAdapterAnnouncement[] Adapters;
		}
	}
