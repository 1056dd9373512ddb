/*
 * Creates PBKDF2 derivers from a password and salt through Rfc2898DeriveBytes, with the library's
 * default iteration count and hash.
 */
using System.Security.Cryptography;

namespace Security.Protection
{
	public class Rfc2898Service: IRfc2898Service
	{
		public IRfc2898Instance DeriveBytes(string password, byte[] salt)
		{
			return new Rfc2898Instance(password, salt);
		}
	}

	public class Rfc2898Instance: IRfc2898Instance
	{
		private Rfc2898DeriveBytes _derive;
		public Rfc2898Instance(string password, byte[] salt)
		{
			this._derive = new Rfc2898DeriveBytes(password, salt);
		}

		/// <summary>
		/// Successive calls continue the derived byte stream rather than restarting it.
		/// </summary>
		public byte[] GetBytes(int length)
		{
			return this._derive.GetBytes(length);
		}
	}
}
