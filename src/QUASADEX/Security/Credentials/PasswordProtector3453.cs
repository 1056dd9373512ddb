/*
 * Wraps a password in a padded record and seals it with the injected protection, then reverses
 * that on decryption. WithProtection must be called before either method, since both go through
 * Protection.
 */
using System.IO;
using Common;
using System.Security.Cryptography;
using QUASADEX.Serialization;
using Security;
using Security.Interfaces;
using QUASADEX.Exceptions;
using QUASADEX.Security.Abstract;


namespace QUASADEX.Security.Credentials
{
	internal class PasswordProtector3453 : IPasswordProtector
	// ===========================================================
	{
		public ISecurityProtocolProtection Protection { get; private set; }

		// -------------------------------------
		public PasswordProtector3453()
		{
		}

		public IPasswordProtector WithProtection(ISecurityProtocolProtection protection)
		{
			Protection = protection;
			return this;
		}

		public byte[] EncryptPassword(string plaintext)
		{
			byte[] content;
			using (MemoryStream ms = new MemoryStream())
			{
				ms.Write(CreateRandom(16));
				ms.WriteVarInteger(1);
				ms.WriteString(plaintext);
				// Pads the record to 80 bytes: a 30-byte record gets 50 random bytes. A 95-byte
				// record gives -15, so 12 bytes are added instead, for 107 in all.
				int pd			= 80 - (int)ms.Length;
				if (pd < 0) pd	= 12;
				ms.Write(CreateRandom(pd));   
				content			= Protection.Protect(ms.ToArray());
			}
			return content;
		}

		public string DecryptPassword(byte[] ciphertext)
		{
			string result;
			using (MemoryStream ms = new MemoryStream())
			{
				ms.Write(Protection.UnProtect(ciphertext));
				ms.Position	= 0;
				// Skips the random prefix and the integer written after it; the padding after the
				// string is never read.
				ms.ReadBuffer(16);
				ms.ReadVarInteger();
				result		= ms.ReadString();
			}
			return result;
		}

		private byte[] CreateRandom(int bytes)
		{
			byte[] result		= new byte[bytes];
			RandomNumberGenerator.Create().GetBytes(result);
			return result;
		}
	}
}
