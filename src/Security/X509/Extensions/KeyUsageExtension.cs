/*
 * Decodes the key usage BIT STRING into one boolean per usage.
 */
using Security.X500;
using Common;
using Serialization.BER;
using System;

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
            var def = Node.Value;

            if (def.Length > 2)
                throw new NotImplementedException();

            // Byte 0 of a BIT STRING value counts the unused bits, so the flags start in byte 1,
            // most significant bit first.
            int v = def[1];

            // For example 0x86 sets DigitalSignature (0x80), CertSign (0x04) and CRLSign (0x02);
            // the lowest bit, 0x01, is not read, and flags already true are never cleared.
            for (int i = 0; i < 7; i++)
            {
                if ((v & (0x80 >> i)) != 0)
                {
                    switch (i)
                    {
                        case 0: DigitalSignature = true; break;
                        case 1: NonRepudiation = true; break;
                        case 2: KeyEncipherment = true; break;
                        case 3: DataEncipherment = true; break;
                        case 4: KeyAgreement = true; break;
                        case 5: CertSign = true; break;
                        case 6: CRLSign = true; break;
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
