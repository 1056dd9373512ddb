/*
 * Builds and reads a non-critical X.509 certificate extension that carries two string lists:
 * service names and repository locations. The list constructor encodes straight into RawData,
 * while the byte constructor decodes RawData back into the two properties. The encoding is a BER
 * SEQUENCE with optional context-specific [1] and [2] children, each wrapping a SEQUENCE of
 * UTF8Strings. TryParse wraps decoding so malformed input yields null plus a logged warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Serialization.BER;
using Common;

namespace Security.P4661
{
    public class P4661CertificateExtension : X509Extension
    {

        public const string OidText = "1.3.6.1.4.1.64584.4994.1";

        public string[] ServiceNames { get; }
        public string[] RepositoryLocations { get; }


        public P4661CertificateExtension( IEnumerable<string> servicenames, IEnumerable<string>repositorynames)
        {
            Oid = new Oid(OidText);
            Critical = false;

            // Null inputs become empty arrays, so properties built this way are never null.
            ServiceNames = servicenames?.ToArray() ?? new string[0];
            RepositoryLocations = repositorynames?.ToArray() ?? new string[0];

            Encode();

        }

        public P4661CertificateExtension(Byte[] rawdata)
        {

            RawData = rawdata;

            (ServiceNames, RepositoryLocations) = Decode();

        }

        public static P4661CertificateExtension TryParse(byte[] rawdata)
        {
            try
            {
                return new P4661CertificateExtension(rawdata);
            }
            catch (Exception ex)
            {
                Log.CreateWarning().WithHeader("E4995-04: certificate extension parsing error:").WithExceptionData(ex).WithStackTrace().Submit();
                return null;
            }
        }


        private ObjectIdentifier ID => ObjectIdentifier.Parse(OidText);
        private string DisplayName => "P4661 DORLERIA Service Parameters";

        private BERNode ToNode() => EncodeToNode();

        private void Encode()
        {
            RawData = EncodeToNode().GetOuterBytes();
        }

        private BERNode EncodeToNode()
        {

            // Empty lists are left out entirely rather than encoded as empty sequences.
            BERNode snode = !IsListNullOrEmpty(ServiceNames) ? BERNode.CreateContextSpecific(1, EncodeStringList(ServiceNames)) : null;
            BERNode rnode = !IsListNullOrEmpty(RepositoryLocations) ? BERNode.CreateContextSpecific(2, EncodeStringList(RepositoryLocations)) : null;

            // OfType drops the null placeholders, so with services {"a"} and no repositories the
            // result is SEQUENCE { [1] { SEQUENCE { UTF8String "a" } } }.
            BERNode pnode = BERNode.CreateSequence(new BERNode[] { snode, rnode }.OfType<BERNode>().ToArray());

            return pnode;

        }


        private bool IsListNullOrEmpty(string[] slist) => slist == null || slist.Length == 0;
        private BERNode EncodeStringList(string[] slist)
        {
            return BERNode.CreateSequence(slist.Select(e => BERNode.CreateUTF8String( e )).ToArray());
        }


        private (string[] servicenames, string[] repositorieslocations) Decode()
        {

            BERNode pnode = BERNode.Parse(RawData);

            string[] servicenames = null;
            string[] repositoryloctions = null;

            foreach (var kv in pnode.Nodes)
            {
                // Children that are not constructed context-specific nodes are skipped, as are tag
                // numbers other than 1 and 2.
                if (kv.Tag.Class == TagClass.ContextSpecific && kv.Tag.IsConstructed)
                {
                    // First throws on an empty wrapper, and any inner nodes after the first are
                    // ignored.
                    var u = kv.Nodes.First();
                    switch (kv.Tag.Number)
                    {
                        // If tag 1 or 2 appears more than once, the last occurrence wins.
                        case 1:
                            servicenames = DecodeStringList(u);
                            break;
                        case 2:
                            repositoryloctions = DecodeStringList(u);
                            break;
                        default:
                            break;
                    }

                }
            }

            return (servicenames, repositoryloctions);

        }

        private string[] DecodeStringList(BERNode u)
        {


            string[] slist;

            // A bare UTF8String is also accepted and read as a one-element list, even though
            // encoding always writes a SEQUENCE.
            if (u.Tag == UniversalTags.UTF8String)
            {
                slist = new string[] { u.GetUTF8String() };
            }
            else if (u.Tag == UniversalTags.SEQUENCE)
            {
                slist = u.Nodes.Select(e => e.GetUTF8String()).ToArray();
            }
            else
            {
                slist = null;
            }

            return slist;
            
        }



    }

}
