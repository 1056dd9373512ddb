/*
 * A password object over a fixed byte array. Comparison is by the bytes of the handle's password.
 * Plain text is always available, by decoding the bytes as UTF-8.
 */
using System.Text;
using QUASADEX.Security.Abstract;
using Common;
using global::Security.Interfaces;
using global::Security.Interfaces.Passwords;

namespace QUASADEX.Security.Credentials
{
	internal class ProtectedPasswordObject : PasswordObject
	{
		private readonly byte[] _passwordbytes;

		public ProtectedPasswordObject(byte[] passwordbytes)
		{
			_passwordbytes = passwordbytes;
		}

		public override bool ComparePassword(IPasswordKeyHandle password)
		{
			// Matches only when CompareS reports zero, meaning the two byte sequences are equal.
			return ByteArrayComparer.CompareS(password.GetPassword(), _passwordbytes) == 0;
		}

		public override bool GetPlainText(out string password)
		{
			password = Encoding.UTF8.GetString(_passwordbytes);
			return true;
		}
	}
}
