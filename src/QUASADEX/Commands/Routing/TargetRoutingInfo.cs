using QUASADEX.Attributes;
using QUASADEX.Commands.Session;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents the routing information for a target location.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.TargetRoutingInfo)]
	public class TargetRoutingInfo
		{
		/// <summary>
		/// The unique identifier of the target location.
		/// </summary>
		[SerializationSyntax(1)]
		public BinaryIdentifier TargetIdentifier;

		/// <summary>
		/// The number of routers traversed.
		/// </summary>
		[SerializationSyntax(2)]
		public int HopCount;

		/// <summary>
		/// The target location specifier, if any.
		/// </summary>
		[SerializationSyntax(3)]
		public TargetLocator[] Locators;

		/// <summary>
		/// Target end-point services, if any.
		/// </summary>
		[SerializationSyntax(4)]
		public ServiceSpecifier[] Services;

		/// <summary>
		/// Accesses the named service identifier, if known.
		/// </summary>
		[SerializationSyntax(5)]
		public string ServiceIdentifier;
		}
	}
