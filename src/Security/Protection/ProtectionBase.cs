using Common;
using Security.Interfaces;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Security.Protection
{
	/// <summary>
	/// Key length and block size are in bytes.
	/// </summary>
	public abstract class ProtectionBase
	{
		public abstract int BlockSize { get; }
		public abstract int KeyLength { get; }

		/// <summary>
		/// Transforms the supplied key argument into the byte array used by this session.
		/// </summary>
		/// <param name="argument">
		/// The key argument. The argument may be a byte-array, an instance of <see cref="IEncryptionKeyData"/>, or
		/// an instance of <see cref="ISymmetricKeyHandle"/>.
		/// </param>
		/// <returns>The key used by this session.</returns>
		/// <exception cref="ArgumentException"/>
		protected byte[] GetKeyFromArgument(object argument)
		{
			// The caller's array is returned without copying, so later changes to it change the
			// key.
			if (argument is byte[] key)
			{
				return key;
			}
			else if (argument is IEncryptionKeyData enckeydata)
			{
				return enckeydata.GetSymmetricKey();
			}
			else if (argument is ISymmetricKeyHandle keyhandle)
			{
				return keyhandle.GetKey();
			}
			else if (argument == null)
			{
				throw new ArgumentException($"E4581-30: protection argument required.");
			}
			else throw new ArgumentException($"E2466-06: protection [{this}] cannot derive symmetric-key from [{argument}].");
		}

		/// <summary>
		/// Length follows BlockSize, e.g. 16 bytes for AES.
		/// </summary>
		protected byte[] GenerateRandomIV()
		{
			byte[] result = new byte[this.BlockSize];
			RandomNumberGenerator.Create().GetBytes(result);
			return result;
		}

	}
}
