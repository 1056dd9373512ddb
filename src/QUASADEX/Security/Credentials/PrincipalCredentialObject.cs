/*
 * A credential base class that adds an owning principal, which must not be null, to the execution
 * target kept by CredentialObject.
 */
using System;
using QUASADEX.Commands.Catalog;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Security;

namespace QUASADEX.Security.Credentials
{
	internal abstract class PrincipalCredentialObject : CredentialObject
	{
		protected IPrincipalHandle Owner { get; }

		public PrincipalCredentialObject(IPrincipalHandle owner, IExecutionTarget target) : base(target)
		{
			Owner = owner ?? throw new ArgumentNullException();
		}
	}
}
