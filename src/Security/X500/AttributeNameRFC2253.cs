using System;
using System.Collections.Generic;
using System.Text;
using Common;
using Serialization.BER;

namespace Security.X500
{
    /// <summary>
    /// Provide a bidirectional mapping from the names used in a Distinguished Name
    /// to the actual numeric ObjectIdentifier.
    /// </summary>
    /// <remarks>
    /// This also acts as a name scope against the global oid's.
    /// </remarks>
    public static class AttributeNameRFC2253
    {
        static Dictionary<ObjectIdentifier, string> _oidToName;
        static Dictionary<string, ObjectIdentifier> _nameToOid;

        /// <summary>
        /// Unknown OIDs come back in dotted form, so every attribute can still be printed.
        /// </summary>
        public static string GetName(ObjectIdentifier oid)
        {
            string s;
            if (_oidToName.TryGetValue(oid, out s))
            {
                return s;
            }

            return oid.ToString();
        }

        /// <summary>
        /// A dotted OID, as GetName gives for an attribute without a name, is read back as such;
        /// returns null for other unknown or wrongly cased names, since the dictionary uses ordinal
        /// matching.
        /// </summary>
        public static ObjectIdentifier GetOID(string name)
        {
            ObjectIdentifier s;
            if (_nameToOid.TryGetValue(name, out s))
            {
                return s;
            }
            if (name.Length > 0 && char.IsDigit(name[0]))
            {
                return ObjectIdentifier.Parse(name);
            }
            return null;
        }

        /// <summary>
        /// Later pairs overwrite earlier ones in both directions, keeping the two maps in step.
        /// </summary>
        static void AddPair(ObjectIdentifier oid, string name)
        {
            _oidToName[oid] = name;
            _nameToOid[name] = oid;
        }

        static AttributeNameRFC2253()
        {
            _oidToName = new Dictionary<ObjectIdentifier, string>();
            _nameToOid = new Dictionary<string, ObjectIdentifier>(); 

            AddPair(ObjectIdentifiers.CommonNameAttribute, "CN");
            AddPair(ObjectIdentifiers.CountryAttribute, "C");
            AddPair(ObjectIdentifiers.OrganizationAttribute, "O");
            AddPair(ObjectIdentifiers.OrganizationUnitAttribute, "OU");
            AddPair(ObjectIdentifiers.EmailAttribute, "E");
        }
    }

    public class AttributeTypeAndValue
    {
        public ObjectIdentifier Type { get; set; }

        public string Value { get; set; }

        public string Name { get { return AttributeNameRFC2253.GetName(Type); } }

        /// <summary>
        /// The value is read as UTF-8 whatever its string tag; other encodings may decode wrongly.
        /// </summary>
        public AttributeTypeAndValue(BERNode node)
        {
            Type = new ObjectIdentifier(node.Nodes[0].Value);
            Value = System.Text.Encoding.UTF8.GetString(node.Nodes[1].Value);
        }

        public AttributeTypeAndValue(ObjectIdentifier oid, string value)
        {
            // Empty values are rejected, so "CN=" with a blank UPN fails here.
            if (string.IsNullOrEmpty(value)) throw new ArgumentException();
            Type = oid;
            Value = value;
        }

        public AttributeTypeAndValue(string soid, string value)
            : this (ObjectIdentifier.Parse(soid), value)
            { }

        public BERNode ToNode()
        {
            var uis = new BERNode(UniversalTags.SEQUENCE);

            uis.Nodes.Add(new BERNode(Type));
            // Always written as UTF8String, so a parsed PrintableString is re-encoded with a
            // different tag.
            uis.Nodes.Add(new BERNode(UniversalTags.UTF8String, System.Text.Encoding.UTF8.GetBytes(Value)));

            return uis;
        }
    }
}
