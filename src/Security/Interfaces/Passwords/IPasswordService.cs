/*
 * Service provider that holds an identity, creates password contexts and sends activation codes.
 */
using System;

namespace Security.Interfaces.Passwords
{
	public interface IPasswordService : IServiceProvider
	{
		ISecurityPrincipal Identity { get; }
		IPasswordContext CreateContext();
		string SendActivationCode(string subscribername);

	}
}
