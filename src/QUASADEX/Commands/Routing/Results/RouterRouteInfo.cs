using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents information about a route.
	/// </summary>
	public class RouterRouteInfo
		{
		/*! The target identifier. */
		public BinaryIdentifier TargetIdentifier;

		/*! The identity of the local agent that communicates with the remote router. */
		public IIdentityReference LocalIdentity;

		/*! The identity of the remote the router. */
		public IIdentityReference RemoteIdentity;

		/*! The adapter kind. */
        public object Kind;

		/*! A human readable representation of the interface. */
		public string DisplayName;

		/// <summary>
		/// The number of routers between here and the target, in the same sense as
		/// TargetRoutingInfo.HopCount.
		/// </summary>
		public int HopCount;


		/// <summary>
		/// Gets or sets the local adapter identifier.
		/// </summary>
		public BinaryIdentifier LocalAdapterIdentifier;

		/// <summary>
		/// Gets or sets the remote adapter identifier.
		/// </summary>
		public BinaryIdentifier RemoteAdapterIdentifier;

		/// <summary>
		/// Gets or sets the optional service identifier.
		/// </summary>
		public string ServiceIdentifier;

		/// <summary>
		/// Gets or sets the service identity.
		/// </summary>
		public object ServiceIdentity;
		}
	}
