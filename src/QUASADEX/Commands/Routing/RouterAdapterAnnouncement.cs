/*
 * Pairs an adapter's binary identifier with its network endpoint descriptor for serialization
 * under tags 1 and 2.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Routing
	{
	[SerializationSyntax(SyntaxIdentifier.RouterAdapterAnnouncement)]
	public class RouterAdapterAnnouncement
		{
		[SerializationSyntax(1)]
		public BinaryIdentifier ID;

		[SerializationSyntax(2)]
		public NetworkEndPointDescriptor EP;
		}
        }
