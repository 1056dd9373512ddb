/*
 * Holds an AES key as a raw block cipher and supplies what GCM-style protection needs:
 * single-block encryption and decryption, the GHASH subkey, per-message IVs and counter-mode key
 * streams. SetKey derives all of these under a lock, and until it runs EncryptBlock and Validate
 * throw. The byte-array Protect and UnProtect wrap their data in memory streams and delegate to
 * ProtectStream and UnProtectStream, which receive this object and the default options chosen at
 * SetKey. AesKeyStream turns an encrypted counter base into readable keystream blocks through
 * KeyStream. CounterModeOperation XORs such blocks into a buffer using the same counter numbering.
 */
using Common;
using Security.Interfaces;
using Security.Interfaces.Algorithms;
using Security.Protection.Streams;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Security.Protection
{
	[ObjectFactory(ObjectFactoryCategory.Worker)]
	public class AesGcmEncryption : ProtectionBase, IProtocolProtection, ISecurityProtocolProtectionSetup, ISecurityProtocolProtection, ISecuritySetup, ISecurityProperties, ISecurityProtocolInitialization, Security.Interfaces.Protection.IStreamProtectionSupport, ISecurityStreamProtectionSetup, ISecurityStreamProtection, Security.Interfaces.Protection.IKeyStreamFactory
	{
		public int BlockSizeExponent => 4;

		public override int BlockSize => this._blocksize;

		public override int KeyLength => 256 >> 3;

		public int TagSize => this.BlockSize;

		public virtual bool IsRandomAccessSupported => false;

		/// <summary>
		/// ECB without padding, so each transform maps one 16-byte block; the zero IV passed when
		/// transforms are created has no effect.
		/// </summary>
		private readonly Aes _aes;
		private readonly int _blocksize;
		private ICryptoTransform _encrypt;
		private ICryptoTransform _decrypt;
		private byte[] _keymat;
		/// <summary>
		/// Guards the shared transforms, which keep internal state, and the key fields that SetKey
		/// replaces.
		/// </summary>
		private readonly object _syncroot = new object();

		/// <summary>
		/// Null until SetKey. It is derived from a SHA-256 digest of the hash subkey rather than
		/// from the key bytes.
		/// </summary>
		public string ID => _h == null ? null : (_h.ToSHA256() is byte[] digest ? DigestFormatter.To7String(digest) : null);

		private byte[] _h;
		/// <summary>
		/// One-shot IV queued by SetIV; GenerateIV hands it out once and then clears it.
		/// </summary>
		private byte[] _nextiv;
		/// <summary>
		/// Default options used when callers pass none. They are set only for keys implementing
		/// ISymmetricKeyWithNoIVATAG and are not reset by later SetKey calls.
		/// </summary>
		private StreamProtectOptions _options;

		public AesGcmEncryption()
		{
			this._aes = Aes.Create();
			this._aes.Mode = CipherMode.ECB;
			this._aes.Padding = PaddingMode.None;
			this._blocksize = this._aes.BlockSize >> 3;
		}

		public override string ToString()
		{
			if (this._encrypt != null)
			{
				return $"{this.GetType().Name}({DigestFormatter.To7String(_h.ToSHA256())})";
			}
			else
			{
				return this.GetType().Name;
			}
		}

		/// <summary>
		/// Clearing _decrypt makes DecryptBlock rebuild it with the new key. _h is the encryption
		/// of an all-zero block, the GHASH hash subkey, so it must be computed after _encrypt is
		/// replaced.
		/// </summary>
		public void SetKey(object argument)
		{
			lock (this._syncroot)
			{
				this._keymat = GetKeyFromArgument(argument);
				this._encrypt = this._aes.CreateEncryptor(this._keymat, new byte[BlockSize]);
				this._decrypt = null;
				this._h = EncryptBlock(new byte[BlockSize]);

				if (argument is ISymmetricKeyStaticIV ivargument)
				{
					byte[] ivbytes = new byte[BlockSize];
					ivargument.GetIV(ivbytes);
					SetIV(ivbytes);
				}
				if (argument is ISymmetricKeyWithNoIVATAG)
				{
					this._options = new StreamProtectOptions() { OmitIV = true, OmitTag = true };
				}
			}
		}

		/// <summary>
		/// Copies the whole output of ProtectStream into one array, using the options chosen at
		/// SetKey.
		/// </summary>
		public byte[] Protect(byte[] plain)
		{
			this.Validate();

			using (MemoryStream plainstream = new MemoryStream(plain))
			{
				using (MemoryStream encstream = new MemoryStream())
				{
					this.Protect(plainstream).CopyTo(encstream);
					return encstream.ToArray();
				}
			}
		}

		public byte[] UnProtect(byte[] enciphered)
		{
			this.Validate();

			MemoryStream plain = new MemoryStream();
			this.UnProtect(new MemoryStream(enciphered)).CopyTo(plain);
			return plain.ToArray();
		}

		public Stream Protect(Stream input, StreamProtectOptions options = null)
		{
			return new ProtectStream(this, input, options ?? this._options);
		}

		public Stream UnProtect(Stream input, StreamProtectOptions options = null)
		{
			return new UnProtectStream(this, input, options ?? this._options);
		}

		/// <summary>
		/// Transforms exactly BlockSize bytes from the start of block; extra bytes in a longer
		/// array are ignored, and a shorter array fails in the transform.
		/// </summary>
		public byte[] EncryptBlock(byte[] block)
		{
			byte[] output;
			lock (this._syncroot)
			{
				ICryptoTransform encrypt = this._encrypt ?? throw new InvalidOperationException($"E2290-07: protection [{this?.ToString()}] key was not set.");
				output = new byte[BlockSize];
				encrypt.TransformBlock(block, 0, BlockSize, output, 0);
			}
			return output;
		}

		public byte[] DecryptBlock(byte[] block)
		{
			byte[] output = new byte[BlockSize];
			lock (this._syncroot)
			{
				if (this._decrypt == null)
				{
					this._decrypt = this._aes.CreateDecryptor(this._keymat, new byte[BlockSize]);
				}
				this._decrypt.TransformBlock(block, 0, BlockSize, output, 0);
			}
			return output;
		}

		/// <summary>
		/// Only a 16-byte IV is accepted. The array is kept by reference, so changes to it before
		/// GenerateIV runs are seen.
		/// </summary>
		public void SetIV(byte[] iv)
		{
			if (iv == null || !(iv.Length == this.BlockSize))
			{
				throw new ArgumentException("E2290-06: protection requires initialization vector.");
			}
			this._nextiv = iv;
		}

		IGHASH Security.Interfaces.Protection.IStreamProtectionSupport.CreateGHASH()
		{
			return Algorithms.GHASH.GHASHFactory.Create(this._h);
		}

		/// <summary>
		/// Returns the queued IV once, then random IVs. For example, two calls after one SetIV give
		/// the queued IV and then a random one.
		/// </summary>
		public virtual byte[] GenerateIV()
		{
			byte[] iv;
			if (this._nextiv == null)
			{
				iv = new byte[BlockSize];
				RandomNumberGenerator.Create().GetBytes(iv);
			}
			else
			{
				iv = this._nextiv;
				this._nextiv = null;
			}
			return iv;
		}

		private void Validate()
		{
			if (this._encrypt == null)
			{
				throw new InvalidOperationException($"encryption key was not set.");
			}
		}

		public Security.Interfaces.Protection.IKeyStream CreateKeyStream()
		{
			return new AesKeyStream(this).Create();
		}

		public Security.Interfaces.Protection.IKeyStream OpenKeyStream(byte[] iv)
		{
			return new AesKeyStream(this).Initialize(iv);
		}

	}

	/// <summary>
	/// Counter-mode key stream whose counter base travels as its IV, encrypted under the parent's
	/// key.
	/// </summary>
	internal class AesKeyStream : KeyStream
	{
		public override int BlockSize => _parent.BlockSize;

		private static int _magic = 1598496683;

		private byte[] _counterbase;

		private AesGcmEncryption _parent;

		public AesKeyStream(AesGcmEncryption parent)
		{
			this._parent = parent;
		}

		public KeyStream Create()
		{
			this._counterbase = new byte[BlockSize];
			RandomNumberGenerator.Create().GetBytes(this._counterbase);

			// The last four bytes carry a fixed marker, so that Initialize can tell whether an IV
			// decrypts correctly under this key.
			Array.Copy(BitConverter.GetBytes(_magic), 0, _counterbase, BlockSize - 4, 4);

			// The exposed IV is the encrypted counter base, so only a holder of the same key can
			// recover the base.
			this.IV = this._parent.EncryptBlock(this._counterbase);
			return this;
		}

		public KeyStream Initialize(byte[] iv)
		{
			this.IV = iv;
			// Decrypting with another key, or a damaged IV, almost surely breaks the marker and
			// raises the integrity error.
			this._counterbase = this._parent.DecryptBlock(iv);
			if (!(BitConverter.ToInt32(this._counterbase, this.BlockSize - 4) == _magic))
				throw new Exceptions.SecuritySerializationException($"E2146-33: security header integrity validation error [{this.GetType().Name}].");

			return this;
		}

		protected override void CalculateBlock(byte[] buffer)
		{
			// The block at stream position p uses counter base + 1 + p/16. Example: Position 32
			// gives base + 3, the same counter XorBuffer uses for the block at position 32.
			long blockseed = 1L + Position / BlockSize;
			Array.Copy(this._counterbase, buffer, BlockSize);
			CounterModeOperation.Add(buffer, blockseed);
			byte[] encryptedblock = _parent.EncryptBlock(buffer);
			Array.Copy(encryptedblock, buffer, encryptedblock.Length);
		}

	}

	/// <summary>
	/// XORs counter-mode keystream into buffers and provides the 16-byte little-endian counter
	/// arithmetic shared with AesKeyStream.
	/// </summary>
	internal class CounterModeOperation
	{
		public int BlockSize => _protection.BlockSize;

		private readonly Security.Interfaces.Protection.IStreamProtectionSupport _protection;
		private readonly byte[] _key;

		public CounterModeOperation(Security.Interfaces.Protection.IStreamProtectionSupport protection, byte[] key)
		{
			this._protection = protection ?? throw new ArgumentNullException();
			this._key = key ?? throw new ArgumentNullException();
		}

		/// <summary>
		/// Treats buffer[offset] as the start of block position/16 and XORs one encrypted counter
		/// into each 16 bytes; the first counter is key + position/16 + 1. Every block is XORed in
		/// full, so the buffer must reach the next multiple of 16 past offset + count.
		/// </summary>
		public void XorBuffer(byte[] buffer, int offset, int count, long position)
		{
			long blockseed = position / BlockSize;

			int end = offset + count;
			byte[] counter = (byte[])this._key.Clone();
			Add(counter, blockseed);
			for (; offset < end; offset += BlockSize)
			{
				Add(counter, 1);
				byte[] encrypted = this._protection.EncryptBlock(counter);
				XorBlockLeft(buffer, offset, encrypted);
			}
		}

		public void XorBlockLeft(byte[] l, int offset, byte[] r)
		{
			int n = r.Length;
			for (int i = 0; i < n; ++i) l[offset + i] ^= r[i];
		}

		/// <summary>
		/// Adds the 64-bit addend, in BitConverter byte order, into the low eight bytes of a
		/// 16-byte counter. A carry out of those bytes is added to byte 8 alone and goes no
		/// further. Example: a low byte of 0xFF plus 1 becomes 0x00 and carries 1 into byte 1.
		/// </summary>
		public static void Add(byte[] counter, long addend)
		{
			int length = 16;
			byte[] array = BitConverter.GetBytes(addend); // 8 bytes
			byte[] result = new byte[length];
			int sum = 0;
			for (int i = 0; i < length; ++i)
			{
				if (i < array.Length)
				{
					sum = array[i] + counter[i] + sum;
					counter[i] = (byte)sum;
					sum >>= 8;
				}
				else if (sum > 0)
				{
					counter[i] = (byte)(counter[i] + sum);
					return;
				}
				else return;
			}
		}

		/// <summary>
		/// Adds 1 with full carry over all 16 bytes, lowest byte first; for example FF FF 00
		/// becomes 00 00 01.
		/// </summary>
		public void Increment(byte[] counter)
		{
			int length = 16;
			int sum = 1;
			for (int i = 0; sum > 0 && i < length; ++i)
			{
				int envalue = counter[i] + sum;
				counter[i] = (byte)envalue;
				sum = envalue >> 8;
			}
		}
	}

	/// <summary>
	/// Endless read-only stream of keystream bytes; the subclass computes one block at a time, and
	/// the stream hands the bytes out across Read calls.
	/// </summary>
	internal abstract class KeyStream : Stream, Security.Interfaces.Protection.IKeyStream
	{
		public abstract int BlockSize { get; }
		public byte[] IV { get; protected set; }

		private long _position;
		private byte[] _buffer;
		/// <summary>
		/// Read offset within _buffer. A null _buffer means the next Read must compute a new block.
		/// </summary>
		private int _offset;

		public KeyStream()
		{
			this._position = 0;
		}

		[Conditional("VERBOSE")]
		protected void Trace(string format, params object[] args)
		{
			string tag = "[" + this.GetHashCode().ToString("X8") + "] ";
			Log.Debug(tag + format, args);
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }

		public override void Flush()
		{
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Can only move to block boundaries, and moving discards a partly read block; setting the
		/// current value keeps it.
		/// </summary>
		public override long Position
		{
			get { return this._position; }
			set
			{
				if (this._position != value)
				{
					if (value % this.BlockSize != 0)
					{
						throw new ArgumentException("E3056-05: seed position must be multiple of block size.");
					}
					this.ClearBlock();
					this._position = value;
				}
			}
		}

		/// <summary>
		/// Always fills all length bytes and returns length, since the keystream never ends.
		/// Example: reading 20 bytes from position 0 computes two blocks and takes 16 + 4 bytes.
		/// That leaves position 20, with 12 bytes of the second block kept for the next Read.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int length)
		{
			int count = length;
			while (count > 0)
			{
				if (this._buffer != null)
				{
					int remaining = Math.Min(this.BlockSize - this._offset, count);
					Array.Copy(this._buffer, this._offset, buffer, offset, remaining);
					this._offset += remaining;
					count -= remaining;
					offset += remaining;
					this._position += remaining;
					if (this._offset == this.BlockSize)
					{
						this._buffer = null;
					}
					else
					{
						Debug.Assert(this._offset < this.BlockSize);
					}
				}
				else
				{
					this.CalculateNext();
				}
			}
			return length;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		private void ClearBlock()
		{
			this._buffer = null;
			this._offset = 0;
		}

		/// <summary>
		/// A new block starts only after the previous one is used up, so Position is a multiple of
		/// BlockSize here, as CalculateBlock requires.
		/// </summary>
		private void CalculateNext()
		{
			this._buffer = new byte[this.BlockSize];
			this._offset = 0;
			this.CalculateBlock(this._buffer);
		}

		protected abstract void CalculateBlock(byte[] buffer);
	}
}
