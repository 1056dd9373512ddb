/*
 * Reads the binary layouts that MessageWriter produces, as UTF-8 frames, and the fields must be
 * consumed in the same order they were written. A public key is a format byte followed by a
 * buffer, and a subject is a name string followed by a key. A signature is a timestamp, a verifier
 * buffer and a flag byte that says which optional fields follow. A certificate is a disposition
 * byte, a subject, a flag byte, an optional restriction, a record count and that many signatures.
 */
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using System.IO;
using System.Text;

namespace BRIVOTEC.Network.Logical.Serialization
{
	// -----------------------------------------------------------------------------------------
	/// <summary>
	/// M4049-08 binary message reading class.
	/// </summary>
	public class MessageReader : NetworkFrameReader
	{
		// --------------------------------------------------------------------------
		// name: MessageReader ctor
		public MessageReader(Stream input, bool leaveOpen) : base(input, Encoding.UTF8, leaveOpen)
		{
		}

		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-08: Read KeyInfo structure from the underlying stream.
		/// </summary>
		public CubeNetPublicKeyInfo ReadPublicKey()
		{
			byte[] buf;
			// The format byte comes first, then the encoded key bytes. Both are wrapped together
			// in a RawPublicKeyInfo.
			CubeNetKeyFormat format = (CubeNetKeyFormat)this.ReadByte();
			buf = this.ReadBuffer();
			CubeNetPublicKeyInfo pki = new RawPublicKeyInfo(buf, format);
			return pki;
		}

		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-08: Read subject structure from the underlying stream.
		/// </summary>
		public Subject ReadSubject()
		{
			string networkname;
			CubeNetPublicKeyInfo key;

			// The name is read before the key, matching WriteSubject.
			networkname = this.ReadString();
			key = this.ReadPublicKey();
			return new Subject(networkname, key);
		}


		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-10: Read a signature structure from the underlying stream.
		/// </summary>
		public Signature ReadSignature()
		{
			int cflags;
			Signature result = new Signature();
			result.TimeCreated = this.ReadTimestamp();
			result.Verifier = this.ReadBuffer();
			// In the flag byte, bit 1 means a public key follows and bit 2 means a disposition
			// follows as a 7-bit encoded int. An absent field keeps its default. For example,
			// cflags 3 reads the key first and then the disposition.
			cflags = this.ReadByte();

			if ((1 & cflags) != 0)
				result.PublicKey = this.ReadPublicKey();

			if ((2 & cflags) != 0)
				result.Disposition = (CertificateDisposition)this.Read7BitEncodedInt();

			return result;
		}


		// -------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-10: read cubenet public security certificate.
		/// </summary>
		public CubeNetCertificate ReadCertificate()
		{
			int cflags;
			int recordcount, r;
			CubeNetCertificate result = new CubeNetCertificate();
			// Here the certificate disposition is a single byte, unlike the 7-bit encoded int used
			// inside a signature.
			result.Disposition = (CertificateDisposition)this.ReadByte();
			result.Subject = this.ReadSubject();
			cflags = this.ReadByte();

			if ((1 & cflags) != 0)
				result.ContingentRestriction = this.ReadString();

			// The count sizes the array, so a count of 0 yields an empty array rather than null.
			recordcount = this.ReadRecordCount();
			Signature[] signatures = new Signature[recordcount];

			for (r = 0; r < recordcount; ++r)
			{
				signatures[r] = this.ReadSignature();
			}
			result.Signatures = signatures;
			return result;
		}
	}
}
