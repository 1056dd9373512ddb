/*
 * Writes keys, subjects, signatures and certificates in the exact field order MessageReader
 * expects. Each optional field is announced by a bit in a flag byte that is written before it, so
 * the reader knows what follows.
 */
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using System.IO;
using System.Text;

namespace BRIVOTEC.Network.Logical.Serialization
{
	// --------------------------------------------------------------------------------------
	public class MessageWriter : NetworkFrameWriter
	{
		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M5039-02: array writer constructor.
		/// </summary>
		public MessageWriter(Stream output, bool leaveOpen) : base(output, Encoding.UTF8, leaveOpen)
		{
		}

		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-08: write key information structure to the underlying stream.
		/// </summary>
		public void WritePublicKey(CubeNetPublicKeyInfo pkinfo)
		{
			// The format is stored in one byte, so the cast truncates any format value above 255.
			this.Write((byte)pkinfo.Format);
			this.WriteBuffer(pkinfo.Encoded);
		}

		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-08: write subject structure to the underlying stream.
		/// </summary>
		public void WriteSubject(Subject subject)
		{
			// The name is written before the key, matching ReadSubject.
			this.Write(subject.NetworkName);
			this.WritePublicKey(subject.PublicKey);
		}

		// ------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-10: Write signature structure to the underlying stream.
		/// </summary>
		public void WriteSignature(Signature signature)
		{
			int cflags = 0;
			this.WriteTimestamp(signature.TimeCreated);
			this.WriteBuffer(signature.Verifier);

			// Bit 1 is set when PublicKey is non-null, and the cast to object makes this a plain
			// reference test. Bit 2 is set when Disposition differs from its default. A default
			// disposition is not written, and the reader leaves it at the default.
			cflags = cflags
				| (((object)signature.PublicKey != null) ? 1 : 0)
				| ((signature.Disposition != default(CertificateDisposition)) ? 2 : 0)
				;

			// The flag byte must come before the optional fields so the reader can decide which
			// ones to read.
			this.Write((byte)(cflags));
			if ((1 & cflags) != 0)
				this.WritePublicKey(signature.PublicKey);

			if ((2 & cflags) != 0)
				this.Write7BitEncodedInt((int)signature.Disposition);
		}

		// -------------------------------------------------------------------------------------
		/// <summary>
		/// M4049-10: write cubenet public security certificate.
		/// </summary>
		public void WriteCertificate(CubeNetCertificate certificate)
		{
			int cflags = 0;
			int r, rc;
			// Null Signatures are written as a count of 0, so a null list comes back from the
			// reader as an empty array.
			Signature[] sigarray = certificate.Signatures ?? new Signature[0];
			rc = sigarray.Length;

			// The disposition is cast to a single byte, as ReadCertificate expects.
			this.Write((byte)certificate.Disposition);
			this.WriteSubject(certificate.Subject);

			// Bit 1 marks a non-null ContingentRestriction, which is written right after the flag
			// byte.
			cflags = cflags
				| (((object)certificate.ContingentRestriction != null) ? 1 : 0)
				;

			this.Write((byte)cflags);
			if ((1 & cflags) != 0)
				this.Write(certificate.ContingentRestriction);

			// The record count precedes the signatures, and ReadCertificate uses it to size its
			// array.
			this.WriteRecordCount(rc);

			for (r = 0; r < rc; ++r)
			{
				this.WriteSignature(sigarray[r]);
			}
		}
	}
}
