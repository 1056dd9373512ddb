using System.IO;
using System.Linq;
using System.Text;

using Common;

namespace Security.P4363.Serialization {
	/// <summary>
	/// This class handles serialization and deserialization of protection key
	/// material.
	/// </summary>
	public class ProtectionKeySerializer {

		/// <summary>
		/// Handley serialization of key material into a stream cryptogram.
		/// </summary>
		/// <param name="argument">
		/// The argument is a reference to the key material.
		/// </param>
		/// <returns>
		/// Returns the a key cryptogram corresponding to the structure present
		/// on the input argument.
		/// </returns>
		public static byte[] SerializeKeyMaterial(ProtectionKeyMaterial argument) {
			byte[] retval;

			// The layout is one format byte 0x01, then a 7-bit encoded length, then the key bytes:
			// for a 32-byte key, 1 + 1 + 32 = 34 bytes. DeserializeKeyMaterial reads the fields in
			// the same order.
			using (var stream = new MemoryStream())
			using (var writer = new Writer(stream)) {
				// magic
				writer.Write((byte)0x01);


				// encryption key
				writer.WriteBuffer(argument.EncryptionKey);

				// BinaryWriter writes straight to the stream, so the bytes are already present
				// here. Because leaveOpen is true, disposing the writer does not close the stream.
				retval = stream.ToArray();
			}

			return retval;
		}

		/// <summary>
		/// Handle deserialization of a key cryptogram into structured
		/// key material.
		/// </summary>
		/// <param name="argument">
		/// The argument is a reference to the key cryptogram.
		/// </param>
		/// <returns>
		/// Returns the dereferenced procection key material from the input
		/// argument.
		/// </returns>
		public static ProtectionKeyMaterial DeserializeKeyMaterial(byte[] argument) {
			var retval = new ProtectionKeyMaterial();
            int magic;
			// An empty buffer throws EndOfStreamException when the first byte is read.
			using (var stream = new MemoryStream(argument))
			using (var reader = new Reader(stream)) {
				// magic
				magic = reader.ReadByte();

				// encryption key
				retval.EncryptionKey = reader.ReadBuffer();

			}
			return retval;
		}

		/// <summary>
		/// This class extends the <seealso cref="BinaryWriter"/> class to
		/// provide extended serialization behavior.
		/// </summary>
		private class Writer
			: BinaryWriter {

			/// <summary>
			/// Construct a new instance of this extended serialization writer
			/// class.
			/// </summary>
			/// <param name="s">
			/// The originating writer stream.
			/// </param>
			public Writer(Stream s)
			: base(s,
				  Encoding.UTF8,
				  true) {
			}

			/// <summary>
			/// Write a binary buffer with its associated length to the
			/// stream.
			/// </summary>
			/// <param name="argument">
			/// The argument is the buffer to write.
			/// </param>
			public void WriteBuffer(byte[] argument) {
				// Lengths under 128 take one prefix byte; 32 is written as 0x20. A null buffer
				// fails on Length.
				Write7BitEncodedInt(argument.Length);
				Write(argument, 0, argument.Length);
			}
		
		} /* private class Writer */

		/// <summary>
		/// This class extends the <seealso cref="BinaryReader"/> class to
		/// provide extended deserialization behavior.
		/// </summary>
		private class Reader
			: BinaryReader {

			/// <summary>
			/// Construct a new instance of this extended serialization reader
			/// class.
			/// </summary>
			/// <param name="s">
			/// The originating reader stream.
			/// </param>
			public Reader(Stream s)
			: base(s,
				  Encoding.UTF8,
				  true) {
			}

			/// <summary>
			/// Handle deseriailzation of buffers with associated length.
			/// </summary>
			/// <returns>
			/// Returns the next binary buffer in the stream.
			/// </returns>
			public byte[] ReadBuffer() {
				// ReadBytes returns fewer bytes than the prefix states, without throwing, when the
				// stream ends early.
				return ReadBytes(Read7BitEncodedInt());
			}
		
		} /* private class Reader */
	
	} /* public class ProtectionKeySerializer */
} /* namespace Security.P4363.Serialization */
