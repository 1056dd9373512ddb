/*
 * Certificate extension holding two string lists, service names and repository locations, and
 * converting them to and from DER bytes. Its encoding is a SEQUENCE that holds an explicit context
 * tag [1] for the service list and [2] for the repository list, each wrapping a SEQUENCE of
 * UTF8Strings, and an empty list is left out entirely. Building from lists encodes immediately
 * into RawData, while building from bytes decodes them. TryParse wraps byte decoding so malformed
 * data gives a logged warning and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Common;
using Serialization.BER;
using Security.Interfaces.Certificates;

namespace Security.P4661
{
    public class P4661CertificateExtension : X509Extension, ICertificateExtension
    {
        public const string OidText = "1.3.6.1.4.1.64584.4994.1";

        public string[] ServiceNames { get; }

        public string[] RepositoryLocations { get; }

        public P4661CertificateExtension(IEnumerable<string> servicenames, IEnumerable<string> repositorynames)
        {
            Oid = new System.Security.Cryptography.Oid(OidText);
            Critical = false;
            
            // Null inputs become empty arrays, so an instance built from lists never exposes null
            // properties.
            var list = servicenames?.ToArray();

            if (list == null)
                list = new string[0];

            ServiceNames = list;

            list = repositorynames?.ToArray();

            if (list == null)
                list = new string[0];

            RepositoryLocations = list;

            Encode();
        }

        public P4661CertificateExtension(byte[] rawdata)
        {
            // From bytes, a list whose tag is missing decodes to null, so one built from empty
            // lists and read back has null properties, not empty arrays.
            RawData = rawdata;
            var (slist, rlist) = Decode();

            ServiceNames = slist;
            RepositoryLocations = rlist;
        }

        public static P4661CertificateExtension TryParse(byte[] rawdata)
        {
            P4661CertificateExtension e;

            try
            {
                e = new P4661CertificateExtension(rawdata);
            }
            catch(Exception x)
            {
                // Every exception from decoding, such as malformed BER or an empty tagged node,
                // ends here as a warning plus a null result.
                Log.CreateWarning().WithHeader($"E4995-04: certificate extension parsing error:").WithExceptionData(x).WithStackTrace().Submit();
                e = null;
            }

            return e;
        }

        ObjectIdentifier ICertificateExtension.ID => ObjectIdentifier.Parse(OidText);


        string ICertificateExtension.DisplayName => "P4661 DORLERIA Service Parameters";

        BERNode ICertificateExtension.ToNode() => EncodeToNode();

        private void Encode()
        {
            RawData = EncodeToNode().GetOuterBytes();
        }

        private BERNode EncodeToNode()
        {
            BERNode servicelist, repolist;

            servicelist = IsListNullOrEmpty(ServiceNames) ? null : BERNode.CreateContextSpecific(1, EncodeStringList(ServiceNames));
            repolist = IsListNullOrEmpty(RepositoryLocations) ? null : BERNode.CreateContextSpecific(2, EncodeStringList(RepositoryLocations));
            
            // OfType drops the null entries for empty lists, so two empty lists encode as an empty
            // SEQUENCE.
            return BERNode.CreateSequence(
                                new BERNode[]{servicelist, repolist}.OfType<BERNode>().ToArray());
        }

        private bool IsListNullOrEmpty(string[] slist) => (slist == null || slist.Length == 0);

        private BERNode EncodeStringList(string[] slist)
        {
            return BERNode.CreateSequence(
                                slist.Select(e => BERNode.CreateUTF8String(e)).ToArray());
        }

        private (string[], string[]) Decode()
        {
            string[] u1 = null;
            string[] u2 = null;

            var bn = BERNode.Parse(RawData);

            foreach(var node in bn.Nodes)
            {
                // Only constructed context-specific children are read; anything else is skipped,
                // as are tag numbers other than 1 and 2.
                if (node.Tag.Class == TagClass.ContextSpecific && node.Tag.IsConstructed)
                {
                    // The first child inside the tag is taken; an empty tagged node makes First
                    // throw, which TryParse turns into null.
                    var t = node.Nodes.First();

                    switch(node.Tag.Number)
                    {
                        case 1:
                        u1 = DecodeStringList(t);
                        break;

                        case 2:
                        u2 = DecodeStringList(t);
                        break;
                    }
                }
                else
                {
                    continue;
                }
            }

            return (u1, u2);
        }

        private string[] DecodeStringList(BERNode u)
        {
            string[] result;

            // A single UTF8String not wrapped in a sequence is accepted as a one-element list, and
            // any other content yields null.
            if (u.Tag == UniversalTags.UTF8String)
            {
                result = new string[]{u.GetUTF8String()};
            }
            else if (u.Tag == UniversalTags.SEQUENCE)
            {
                result = u.Nodes.Select(e => e.GetUTF8String()).ToArray();
            }
            else
            {
                result = null;
            }

            return result;
        }

        byte[] ICertificateExtension.RawData { get => RawData; set => RawData = value; }
    }
}
