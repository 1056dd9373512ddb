using Security.X500;
using Common;
using Serialization.BER;
using System.Collections.Generic;
using System.Linq;

namespace Security.X509.Extensions
{
    /// <summary>
    /// Implements an X.509 certificate extension defining the purpose of the host, since X.509 uses
    /// certificates as the basic authentication type used to access different services over the
    /// network.
    /// </summary>
    public class ExtendedKeyUsageExtension : EncodedExtension
    {
        private List<ObjectIdentifier> _oids;

        public ExtendedKeyUsageExtension()
        {
            _oids = new List<ObjectIdentifier>();
        }

        public override ObjectIdentifier ID => ObjectIdentifiers.ExtendedKeyUsageExtension;
        public IEnumerable<ObjectIdentifier> OIDs => _oids;

        /// <summary>
        /// Add an extened key usage object identifier value into the collection.
        /// </summary>
        /// <param name="oid">OID for authentication.</param>
        public void Add(ObjectIdentifier oid)
        {
            // Add drops duplicates by CompareTo, but AddRange below appends without checking.
            if (!_oids.Any(o => o.CompareTo(oid) == 0))
            {
                _oids.Add(oid);
            }
        }

        public void AddRange(IEnumerable<ObjectIdentifier> oids)
        {
            _oids.AddRange(oids);
        }
        protected override void ReadNode()
        {
            Node.ValidateTag(UniversalTags.SEQUENCE);
            // Parsing replaces the list wholesale.
            _oids = new List<ObjectIdentifier>(Node.Nodes.Select(n => n.GetObjectIdentifier()));
        }
        protected override void WriteNode()
        {
            Node = BERNode.CreateSequence();
            Node.Nodes.AddRange(_oids.Select(o => BERNode.CreateObjectIdentifier(o)));
        }
    }
}
