/*
 * Supplies the manager identity, read from the execution target's default identity on each access,
 * not cached.
 */
using Common;
using Security;
using Security.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;


namespace QUASADEX.Security.Implementation.AuthenticationManager
{
	internal abstract class AuthenticationManager04Identity : AuthenticationManager03Sessions
	// =================================================================================
	{
		protected override IPrincipalHandle ManagerIdentity => GetManagerIdentity();

		protected AuthenticationManager04Identity(IExecutionTarget et)
			: base(et)
		{ }

		private IPrincipalHandle GetManagerIdentity()
		{
			IPrincipalHandle principal;
			// Throws when the target has no default identity; a background lookup that falls back
			// to this identity then ends in a failed credential event.
			if ((principal = Target.GetDefaultIdentity()) == null)
				throw new PrincipalRequiredException("E2582-07: authentication manager [" + Target + "] default identity unavailable.");
			return principal;
		}
	}
}
