using QUASADEX.Attributes;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Server.Proxy
	{
	/// <summary>
	/// Represents the command to pass one or more bytes to the backend proxy during proxy communications.
	/// </summary>
	[PermissionRequirement(typeof(MinimalAccess))]
	public class ProxyDataRequest
        {
		/// <summary>
		/// Accesses the bytes to be sent to the remote endpoint.
		/// </summary>
		public byte[] Content;
        }
    }
