/*
 * Contracts for validating principal status, creating protocol client and server terminals,
 * signing and verifying with DSA, and granting or revoking trust in name root keys.
 */
using System;

namespace Security.Interfaces
{
	public interface IPrincipalValidationStatus
	{
		void ValidateStatus();
	}

	public interface ISecurityProtocolServerFactory
	{
		ISecurityProtocolTerminal CreateServer();
	}

	public interface ISecurityProtocolClientFactory
	{
		ISecurityProtocolTerminal CreateClient();
	}
}

namespace Security.Interfaces.Principals
{
	public interface IPrincipalSigner : ISecurityPrincipal, IServiceProvider
	{
		/// <summary>
		/// StandalonePrincipal returns r followed by s, and its verification splits the data at the
		/// midpoint.
		/// </summary>
		byte[] CalculateDSASignature(byte[] m);
		byte[] CalculateDSASignature(byte[] m, Key signer);
		bool VerifyDSASignature(byte[] m, byte[] verifydata);
		bool VerifyDSASignature(byte[] m, Key signer, byte[] verifydata);
	}

	public interface IPrincipalNameTrust
	{
		void GrantNameTrust(Key rootkey);
		void RevokeNameTrust(Key rootkey);
	}
}
