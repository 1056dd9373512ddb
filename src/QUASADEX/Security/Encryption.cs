/*
 * Encrypts a stream into a self-contained format of a random IV followed by the ciphertext, and
 * decrypts that format back into a readable stream. The base class handles IV generation, IV
 * reading and the CryptoStream plumbing, while a subclass supplies the block size and the cipher
 * transforms. The AES subclass uses CBC with PKCS7 padding and the same key for every call.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace QUASADEX.Security
	{
	internal abstract class StreamEncryptionContext
		{
		public abstract int BlockSize { get; }

		protected abstract ICryptoTransform GetEncryptTransform(byte[] iv);

		protected abstract ICryptoTransform GetDecryptTransform(byte[] iv);

		public void Encrypt(Stream argument, Stream destination)
			{
			byte[] iv = GenerateIV();

			if (iv != null && iv.Length > 0)
				{
				destination.Write(iv, 0, iv.Length);
				}

			CryptoStream stream = new CryptoStream(destination, GetEncryptTransform(iv), CryptoStreamMode.Write);

			argument.CopyTo(stream);
			// FlushFinalBlock writes the last padded block; without it the ciphertext would be
			// short by up to one block.
			stream.FlushFinalBlock();
			}

		public Stream Encrypt(Stream argument)
			{
			MemoryStream destination = new MemoryStream();

			Encrypt(argument, destination);
			destination.Position = 0;

			return destination;
			}

		public Stream Decrypt(Stream argument)
			{
			// The first BlockSize bytes are consumed as the IV, so the returned stream yields only
			// plaintext; if the input ends early, the rest of the IV stays zero.
			byte[] iv = ReadIV(argument);
			CryptoStream stream = new CryptoStream(argument, GetDecryptTransform(iv), CryptoStreamMode.Read);

			return stream;
			}


		protected virtual byte[] ReadIV(Stream s)
			{
			byte[] iv = new byte[BlockSize];
			// A single Read may return fewer bytes than the block size, so reads repeat until the
			// IV is full or the stream ends.
			int read = 0;

			while (read < iv.Length)
				{
				int n = s.Read(iv, read, iv.Length - read);

				if (n <= 0)
					{
					break;
					}

				read += n;
				}

			return iv;
			}

		protected virtual byte[] GenerateIV()
			{
			byte[] iv = new byte[BlockSize];

			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
				rng.GetBytes(iv);
				}

			return iv;
			}
		}

	internal class Type2StreamEncryptionContext : StreamEncryptionContext
		{
		private Aes _aes;

		private byte[] _enckey;

		/// <summary>
		/// Aes.BlockSize is in bits, so AES's 128 bits give a 16-byte IV.
		/// </summary>
		public override int BlockSize => _aes.BlockSize / 8;

		public Type2StreamEncryptionContext(byte[] enckey)
			{
			_aes = Aes.Create();
			_aes.Mode = CipherMode.CBC;
			_aes.Padding = PaddingMode.PKCS7;

			_enckey = enckey;
			}

		protected override ICryptoTransform GetEncryptTransform(byte[] iv) => _aes.CreateEncryptor(_enckey, iv);

		protected override ICryptoTransform GetDecryptTransform(byte[] iv) => _aes.CreateDecryptor(_enckey, iv);
		}
	}
