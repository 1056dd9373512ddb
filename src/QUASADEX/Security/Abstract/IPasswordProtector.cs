/*
 * Encrypts password text to bytes and decrypts it back; WithProtection returns a protector bound
 * to a given protocol protection.
 */
using QUASADEX.Security.Authentication;
using Cube;
using Cube.Exceptions;
using Security.Interfaces;
using Security.Protection;
using System;

namespace QUASADEX.Security.Abstract
{
	internal interface IPasswordProtector
	{
		IPasswordProtector WithProtection(ISecurityProtocolProtection protection);

		Byte[] EncryptPassword(String plaintext);
		String DecryptPassword(Byte[] ciphertext);
	}
}
