/*
 * Builds a non-critical Subject Alternative Name extension, either from ready DER bytes or by
 * encoding a list of names into a DER sequence. Each name is tested in turn as an email address,
 * then a host name, then an absolute URI, and the first match decides its tag. A name matching
 * none of these aborts with NotSupportedException.
 */
using Serialization.BER;
using System;
using System.Security.Cryptography.X509Certificates;
using Common;
using Security;

namespace DORLERIA.Security
{
    ///<summary>
    /// <para>Managed implementation of the Subject Alternative Name extension.</para>
    ///</summary>
    class X509SanExtension : X509Extension
    {
        public X509SanExtension(byte[] rawData) : base("2.5.29.17", rawData, false)
        {
        }

        public X509SanExtension(params string[] names) : base("2.5.29.17", Encode(names), false)
        {
        }

        private static byte[] Encode(string[] names)
        {
            // Context-specific tag 6 is the uniformResourceIdentifier choice of a general name.
            var itemTag = new X690Tag(TagClass.ContextSpecific, false, 6);
            var ans = BERNode.CreateSequence();

            foreach (var n in names)
            {
                if (NameValidation.ValidateEmailName(n))
                {
                    ans.Nodes.Add(BERNode.CreateIA5String(n, UniversalTags.CS1P));
                    continue;
                }

                if (NameValidation.ValidateHostName(n))
                {
                    ans.Nodes.Add(BERNode.CreateIA5String(n, UniversalTags.CS2P));
                    continue;
                }

                if (Uri.TryCreate(n, UriKind.Absolute, out _))
                {
                    ans.Nodes.Add(BERNode.CreateIA5String(n, itemTag));
                    continue;
                }

                throw new NotSupportedException($"E5151-06: " +
                    $"name {n.Quote()} was not identified as the candidate of a generalized-name.");
            }

            // The whole sequence, tag and length included, becomes the extension value.
            return ans.GetOuterBytes();

        }

    }
}
