/*
 * Converts a CryptogramContent to and from BER: a sequence of a UTF8String holding the algorithm
 * name, followed by an OctetString holding the key material. EncodeCryptogram returns the complete
 * outer encoding, so its bytes can be passed straight to DecodeCryptogram.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Serialization.BER;

using DORLERIA.Repositories;
using DORLERIA.Streams;
using DORLERIA.Security.Data;

namespace DORLERIA.Security
{
    /// <summary>
    /// Implements serialization and de-serialization of cryptogram content.
    /// </summary>
    public class SecurityDataSerializer
    {
        /// <summary>
        /// Encodes cryptogram content.
        /// </summary>
        /// <param name="cryptogram"></param>
        /// <returns></returns>
        public byte[] EncodeCryptogram(CryptogramContent cryptogram)
        {
            var algorithm = BERNode.CreateUTF8String(cryptogram.Algorithm);
            var keymaterial = BERNode.CreateOctetString(cryptogram.KeyMaterial);

            var result = BERNode.CreateSequence(algorithm, keymaterial);

            return result.GetOuterBytes();
        }

        /// <summary>
        /// Decodes cryptogram content.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public CryptogramContent DecodeCryptogram(byte[] content)
        {
            // Fields are read by position, in the order EncodeCryptogram writes them: node 0 holds
            // the algorithm name and node 1 the key material bytes.
            var pn = BERNode.Parse(content);

            var result = new CryptogramContent()
            {
                Algorithm = pn.Nodes[0].GetUTF8String(),
                KeyMaterial = pn.Nodes[1].Value
            };

            return result;
        }
    }
}
