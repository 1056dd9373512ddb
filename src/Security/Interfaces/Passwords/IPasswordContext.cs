/*
 * Context for challenge generation, activation decryption and verification, and login
 * verification, the last three keyed by a upn string.
 */
using System;

namespace Security.Interfaces.Passwords
{
	public interface IPasswordContext : IServiceProvider
	{
		void GenerateChallenge(byte[] commitment, out byte[] challenge, out byte[] managerkey);

		void DecryptActivation(string upn, byte[] c1, byte[] c2);

		bool VerifyActivation(string upn, byte[] pwdr1);

		bool VerifyLogin(string upn, byte[] r, byte[] s);
	}
}
