/*
 * Maps the subject key identifier extension's OCTET STRING node to and from the KeyId byte array.
 */
using System;
using Common;
using Serialization.BER;
using Security.X500;
using Security.Interfaces.Certificates;

namespace Security.X509.Extensions
{
	/// <summary>
	/// RFC 3280 - 4.2.1.2. Subject Key Identifier
	/// </summary>
	public class SubjectKeyIdentifierExtension : EncodedExtension
	{
		public override ObjectIdentifier ID
		{
			get { return ObjectIdentifiers.SubjectKeyIdentifierExtension; }
		}

		public byte[] KeyId { get; set; }

		protected override void ReadNode()
		{
			// Any node that is not an OCTET STRING is rejected before KeyId is taken from its
			// contents.
			if ((GenericTag)this.Node.Tag != (GenericTag)UniversalTags.OCTET_STRING)
				throw new ArgumentException("expected OCTET STRING for subject key identifier.");
			this.KeyId = this.Node.Value;
		}

		protected override void WriteNode()
		{
			this.Node = BERNode.CreateOctetString(this.KeyId);
		}
	}
}
