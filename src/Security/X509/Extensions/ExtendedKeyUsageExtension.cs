using Security.X500;
using Common;
using Serialization.BER;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Security.X509.Extensions
{
    /// <summary>
    /// extended key usage extension indicates one or more purposes for which the certified public key may be used, in addition to or in place of the basic purposes indicated in the key usage extension.
    /// </summary>
    public class ExtendedKeyUsageExtension : EncodedExtension
    {
        List<ObjectIdentifier> _oids;

        public override ObjectIdentifier ID => ObjectIdentifiers.ExtendedKeyUsageExtension;

        public IEnumerable<ObjectIdentifier> OIDs => _oids;

        public ExtendedKeyUsageExtension() =>
            _oids = new List<ObjectIdentifier>();

        public void Add(ObjectIdentifier oid)
        {
            // Add ignores duplicates, but AddRange appends them as given.
            if (_oids.Any(o => o.CompareTo(oid.ToString()) == 0))
                return;
            _oids.Add(oid);
        }

        public void AddRange(IEnumerable<ObjectIdentifier> oids) =>
            _oids.AddRange(oids);

        protected override void ReadNode()
        {
            Node.ValidateTag(UniversalTags.SEQUENCE);
            // Reading replaces the OIDs instead of merging.
            _oids = new List<ObjectIdentifier>(Node.Nodes.Select(n => n.GetObjectIdentifier()));
        }

        protected override void WriteNode()
        {
            Node = BERNode.CreateSequence();
            Node.Nodes.AddRange(_oids.Select(o => BERNode.CreateObjectIdentifier(o)));
        }
    }
}
