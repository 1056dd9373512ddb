using System.Reflection.Emit;
using QUASADEX.Attributes;
using QUASADEX.Commands.Server;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Server.Proxy
	{
	/// <summary>
	/// Each clause may appear any number of times in any order, and a later occurrence overwrites
	/// the earlier one. TIMEOUT passes its number through MakeLong, so Timeout holds the converted
	/// value rather than the raw token.
	/// </summary>
	[SyntaxSpecification(@"
        {
            FROM NetworkEndPointDescriptor . Listener = $ .
        |
            TO NetworkEndPointDescriptor . Destination = $ .
        |
            TIMEOUT number . Timeout = MakeLong($) .
        |
            AS IdentitySpecifier . Identity = $ .
        }
    ")]
	public class FrontendProxyParameters
		{
		/// <summary>
		/// Accesses the network endpoint descriptor of the frontend proxy.
		/// </summary>
		public NetworkEndPointDescriptor Listener;

		/// <summary>
		/// Accesses the network endpoint descriptor of the backend proxy.
		/// </summary>
		public NetworkEndPointDescriptor Destination;

		/// <summary>
		/// Accesses the idle connection timeout of the endpoint.
		/// </summary>
		public object Timeout;

		/// <summary>
		/// Accesses the identity of the proxy operations.
		/// </summary>
		public object Identity;
		}
	}
