using QUASADEX;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using Common;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// Provides an authentication driver creating digital identity client sessions
	/// for a hosting target.
	/// </summary>
	internal class DigitalIdentityHostingDriver : IHosting2109AuthenticationDriver
	{
		/// <summary>
		/// Each call creates a separate client session bound to the target.
		/// </summary>
		public Security.Interfaces.Authentication.IAuthenticationSession Initialize(IExecutionTarget target, AuthenticationMethodDescriptor descriptor)
		{
			return new DigitalIdentityClient(target);
		}
	}
}
