using BRIVOTEC.Security.Data;
using Serialization.BER;
using System;
using System.Linq;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// Provides encoding services for partial certificates.
    /// </summary>
    public static class CubeNetSignatureFormatter
    {
        /// <summary>
        /// Encode the given certificate tbs.
        /// </summary>
        /// <param name="networkname">The subject of the certificate.</param>
        /// <param name="encodedkey">The subject's subject public key.</param>
        /// <param name="disposition">The expected disposition of the certificate.</param>
        /// <param name="timesigned">The time to be applied to the certificate.</param>
        /// <param name="contingent">The contingency of the certificate counter-signing.</param>
        /// <returns>Returns the encoded certificate tbs parameters.</returns>
        public static byte[] EncodeCertificateTBS(
            byte[] encodedkey,
            string networkname,
            CertificateDisposition disposition,
            DateTime timesigned,
            string contingent)
        {
            // The key must already be BER encoded; its child nodes are copied into a fresh
            // sequence so the key's own outer tag is not carried into the tbs.
            var key = BERNode.Parse(encodedkey);

            /*
             * Step 2: Create the tbs node.
             */
            var tbs = BERNode.CreateSequence();
            tbs.Nodes.Add(BERNode.CreateUTF8String(networkname));
            tbs.Nodes.Add(BERNode.CreateSequence(key.Nodes.ToArray()));
            // Fields 1 and 2 are always present; the disposition is written as its numeric enum
            // value and the time as raw ticks, so signer and verifier must pass the same values.
            tbs.Nodes.Add(BERNode.CreateContextSpecific(1, BERNode.CreateSignedInteger((long)disposition)));
            tbs.Nodes.Add(BERNode.CreateContextSpecific(2, BERNode.CreateSignedInteger(timesigned.Ticks)));

            /*
             * Step 3: If there is a contingency, include it in the tbs.
             */
            if (null != contingent)
            {
                // Field 3 appears only for a non-null contingency; an empty string still adds the
                // field, so null and empty encode differently.
                tbs.Nodes.Add(BERNode.CreateContextSpecific(3, BERNode.CreateUTF8String(contingent)));
            }

            /*
             * Step 4: Return the encoded tbs.
             */
            return tbs.GetOuterBytes();
        }
    }
}
