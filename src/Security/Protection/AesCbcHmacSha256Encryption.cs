/*
 * Encrypts byte arrays and streams with AES in CBC mode with PKCS7 padding, and authenticates the
 * result with an HMAC keyed by the same key bytes, in the layout IV, ciphertext, MAC. SetKey must
 * run first. It sets the key, the cipher, the IV source and the HMAC instance whose hash size
 * fixes the MAC length that both UnProtect methods rely on. The stream Protect feeds its input
 * through ProtectionBuffer in 8192-byte chunks, while the stream UnProtect checks the MAC over the
 * whole ciphertext before decrypting any of it. EncryptBlock transforms single blocks on a
 * separate, lazily built ECB instance.
 */
using Common;
using Security.Exceptions;
using Security.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Security.Protection
{
	public class AesCbcHmacSha256Encryption : ProtectionBase, IProtocolProtection, ISecurityProtocolProtectionSetup, ISecurityProtocolProtection, ISecuritySetup, ISecurityProperties, ISecurityProtocolInitialization, ISecurityStreamProtectionSetup, ISecurityStreamProtection
	{
		/// <summary>
		/// CBC/PKCS7 instance whose BlockSize gives the IV length, so IVLength and BlockSize throw
		/// before SetKey.
		/// </summary>
		private Aes _aes;
		private byte[] _key;
		/// <summary>
		/// Used only for its HashSize; every MAC computation builds a new keyed HMAC in CreateMAC.
		/// </summary>
		private HMAC _ehmac;
		private ISymmetricKeyStaticIV _ivsource;
		/// <summary>
		/// Set by SetIV; while not null, GetIV returns this same array for every Protect call
		/// instead of a fresh IV.
		/// </summary>
		private byte[] _staticiv;

		private int IVLength => _aes.BlockSize >> 3;

		private int MACLength => _ehmac.HashSize >> 3;

		public override int BlockSize => _aes.BlockSize >> 3;

		public override int KeyLength => 256 / 8;

		public bool IsRandomAccessSupported => false;

		/// <summary>
		/// Built on the first EncryptBlock from _key as it is then, so SetKey must come first, and
		/// later SetKey calls do not change it.
		/// </summary>
		private readonly Lazy<Aes> _aesecb;

		private const int BufferSize = 8192;

		public AesCbcHmacSha256Encryption()
		{
			this._aesecb = new Lazy<Aes>(this.ValidateAesEcb);
		}

		[Conditional("VERBOSE")]
		private void Trace(string format, params object[] args)
		{
			Log.Debug($"[{this.GetType().Name}] {format}", args);
		}

		private Aes ValidateAesEcb()
		{
			Aes aes2 = Aes.Create();
			aes2.Mode = CipherMode.ECB;
			aes2.Padding = PaddingMode.None;
			aes2.Key = this._key;
			return aes2;
		}

		/// <summary>
		/// Resolves the key through ProtectionBase and remembers the argument as an IV source when
		/// it implements ISymmetricKeyStaticIV.
		/// </summary>
		public virtual void SetKey(object argument)
		{
			this._key = GetKeyFromArgument(argument);
			this._aes = Aes.Create();
			this._aes.Mode = CipherMode.CBC;
			this._aes.Padding = PaddingMode.PKCS7;
			this._ivsource = argument as ISymmetricKeyStaticIV;
			this._ehmac = HMAC.Create();
		}

		/// <summary>
		/// The MAC covers only the ciphertext. Example: 20 plain bytes pad to 32 ciphertext bytes,
		/// so the output is 16 + 32 + MAC-length bytes.
		/// </summary>
		public byte[] Protect(byte[] plain)
		{
			byte[] iv = this.GetIV();
			byte[] mac;

			using (ICryptoTransform encryptor = this._aes.CreateEncryptor(this._key, iv))
			{
				byte[] encrypted = encryptor.TransformFinalBlock(plain, 0, plain.Length);

				using (HashAlgorithm matransform = this.CreateMAC())
				{
					matransform.TransformFinalBlock(encrypted, 0, encrypted.Length);
					mac = matransform.Hash;
				}

				MemoryStream ms = new MemoryStream();
				ms.Write(iv);
				ms.Write(encrypted);
				ms.Write(mac);

				return ms.ToArray();
			}
		}

		public byte[] UnProtect(byte[] enciphered)
		{
			if (enciphered == null)
			{
				throw new ArgumentNullException();
			}
			// The shortest valid input holds only IV and MAC; this check keeps encryptedsize from
			// going negative.
			if (enciphered.Length < this.IVLength + this.MACLength)
			{
				throw new SecuritySerializationException("E2785-18: protected input data is too short.");
			}
			ICryptoTransform decryptor;
			byte[] plainbytes;
			byte[] iv = new byte[this.IVLength];
			Array.Copy(enciphered, 0, iv, 0, iv.Length);
			byte[] expectedmac;
			byte[] actualmac;
			// Example: a 100-byte input with a 16-byte IV and a 32-byte MAC leaves 52 ciphertext
			// bytes at offset 16, and the expected MAC is taken from offset 68.
			int encryptedsize = enciphered.Length - this.IVLength - this.MACLength;
			expectedmac = new byte[this.MACLength];
			Array.Copy(enciphered, this.IVLength + encryptedsize, expectedmac, 0, this.MACLength);
			using (HashAlgorithm mac = CreateMAC())
			{
				mac.TransformFinalBlock(enciphered, this.IVLength, encryptedsize);
				actualmac = mac.Hash;
			}

			// The MAC is checked before decryption, so altered data is rejected before its padding
			// is processed.
			if (new ByteArrayComparer().Compare(actualmac, expectedmac) != 0)
			{
				throw new SecurityProtocolException("E3743-05: data protection MAC error.");
			}
			using (decryptor = this._aes.CreateDecryptor(this._key, iv))
			{
				plainbytes = decryptor.TransformFinalBlock(enciphered, this.IVLength, encryptedsize);
			}
			return plainbytes;
		}

		public Stream Protect(Stream stream, Interfaces.StreamProtectOptions options = null)
		{
			byte[] iv = this.GetIV();
			byte[] mac;
			MemoryStream plainstream;

			using (ICryptoTransform encryptor = this._aes.CreateEncryptor(this._key, iv))
			{
				HashAlgorithm actualmac = this.CreateMAC();
				plainstream = new MemoryStream();
				plainstream.Write(iv);

				ProtectionBuffer encbuffer = new ProtectionBuffer(BufferSize);

				// Each pass encrypts the whole AES blocks among up to 8192 read bytes, MACs them
				// and writes them, and leaves any partial block in the buffer. When a read returns
				// less than a full buffer, the leftover bytes are padded, MACed as the final MAC
				// input and written. An input that is an exact multiple of 8192 bytes therefore
				// ends with an empty read and a padding-only block.
				for (; ; )
				{
					encbuffer.Read(stream)
						.Transform(encryptor)
						.MAC(actualmac)
						.Write(plainstream);

					if (encbuffer.IsLastBlock)
					{
						encbuffer.Transform(encryptor)
							.MAC(actualmac)
							.Write(plainstream);
						break;
					}
				}
				// Valid because the tail step finalized the MAC with TransformFinalBlock.
				mac = actualmac.Hash;
				plainstream.Write(mac);
			}
			// Rewound so the caller reads from the IV onwards.
			plainstream.Position = 0;
			return plainstream;
		}

		public Stream UnProtect(Stream stream, Interfaces.StreamProtectOptions options = null)
		{
			// The stream must report Length and accept Position changes, since ReadEnciphered
			// seeks back to the ciphertext start.
			long streamsize = stream.Length;
			if (streamsize < this.IVLength + this.MACLength)
			{
				throw new SecuritySerializationException("E2785-19: protected input data is too short.");
			}
			byte[] iv = new byte[IVLength];
			stream.Read(iv, 0, iv.Length);
			var actualmac = this.CreateMAC();

			long encsize = streamsize - this.IVLength - this.MACLength;
			long encstart = stream.Position;
			byte[] chunk = new byte[BufferSize];

			// The ciphertext is read twice from its start, chunk by chunk: once for the MAC, then,
			// only when that matches, for decryption.
			void ReadEnciphered(Action<int> consume)
			{
				stream.Position = encstart;
				for (long remaining = encsize; remaining > 0; )
				{
					int n = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
					if (n <= 0)
					{
						break;
					}
					consume(n);
					remaining -= n;
				}
			}

			ReadEnciphered(n => actualmac.TransformBlock(chunk, 0, n, null, 0));
			actualmac.TransformFinalBlock(chunk, 0, 0);

			byte[] actualmacvalue = actualmac.Hash;
			byte[] expectedmacvalue = new byte[MACLength];
			// After the MAC pass the stream sits just past the ciphertext, so this read takes the
			// trailing MAC.
			stream.Read(expectedmacvalue, 0, expectedmacvalue.Length);

			if (!(new ByteArrayComparer().Equals(expectedmacvalue, actualmacvalue)))
			{
				throw new Exception("MAC error.");
			}

			var decrypt = this._aes.CreateDecryptor(this._key, iv);
			var plainstream = new MemoryStream();
			var cs = new CryptoStream(plainstream, decrypt, CryptoStreamMode.Write);

			ReadEnciphered(n => cs.Write(chunk, 0, n));
			// Completes CBC decryption and strips the PKCS7 padding.
			cs.FlushFinalBlock();

			plainstream.Position = 0;
			return plainstream;
		}

		/// <summary>
		/// A static IV from SetIV wins; otherwise a new array is filled by the key's IV source when
		/// one was given, or with random bytes.
		/// </summary>
		private byte[] GetIV()
		{
			byte[] iv;
			if (this._staticiv == null)
			{
				iv = new byte[IVLength];
				if (_ivsource == null)
				{
					RandomNumberGenerator.Create().GetBytes(iv);
				}
				else
				{
					_ivsource.GetIV(iv);
				}
			}
			else
			{
				iv = this._staticiv;
			}
			return iv;
		}

		private HashAlgorithm CreateMAC()
		{
			var hmac = HMAC.Create();
			hmac.Key = this._key;
			return hmac;
		}

		/// <summary>
		/// Padding is off, so the input length must be a multiple of 16 bytes; each block is
		/// encrypted independently.
		/// </summary>
		public byte[] EncryptBlock(byte[] counter)
		{
			using (ICryptoTransform encryptor = this._aesecb.Value.CreateEncryptor())
			{
				return encryptor.TransformFinalBlock(counter, 0, counter.Length);
			}
		}

		public void SetIV(byte[] iv)
		{
			this._staticiv = iv;
		}

	}
}
