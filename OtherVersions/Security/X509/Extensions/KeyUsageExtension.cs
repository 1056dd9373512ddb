/*
 * Decodes the key usage extension's BIT STRING into seven boolean flags; writing throws
 * NotImplementedException.
 */
using System;
using Common;
using Serialization.BER;
using Security.X500;

namespace Security.X509.Extensions
{
	public class KeyUsageExtension : EncodedExtension
	{
		public override ObjectIdentifier ID
		{
			get { return ObjectIdentifiers.KeyUsageExtension; }
		}

		public bool DigitalSignature { get; set; }

		public bool NonRepudiation { get; set; }

		public bool KeyEncipherment { get; set; }

		public bool DataEncipherment { get; set; }

		public bool KeyAgreement { get; set; }

		public bool CertSign { get; set; }

		public bool CRLSign { get; set; }

		protected override void ReadNode()
		{
			var data = this.Node.Value;
			// Only the unused-bits byte plus one flag byte are accepted; a longer value throws.
			if (data.Length > 2)
				throw new NotImplementedException();
			// The first byte counts unused trailing bits, and the mask clears them before testing.
			// Example: bytes 05 A0 give mask 0xFF << 5, which is 0xE0, so bits is 0xA0; i=0 and
			// i=2 match and set DigitalSignature and KeyEncipherment.
			int unused = data[0];
			int bits = data[1] & (0xFF << unused);
			// Only the top seven bits are tested; the lowest bit maps to no property.
			for (int i = 0; i < 7; i++) // last bit not used
			{
				if ((bits & (0x80 >> i)) != 0)
				{
					switch (i)
					{
						case 0: this.DigitalSignature = true; break;
						case 1: this.NonRepudiation = true; break;
						case 2: this.KeyEncipherment = true; break;
						case 3: this.DataEncipherment = true; break;
						case 4: this.KeyAgreement = true; break;
						case 5: this.CertSign = true; break;
						case 6: this.CRLSign = true; break;
					}
				}
			}
		}

		protected override void WriteNode()
		{
			throw new NotImplementedException();
		}
	}
}
