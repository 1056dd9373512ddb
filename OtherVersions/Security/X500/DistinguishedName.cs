/*
 * Holds an X.500 name as an ordered list of relative names, each a group of attribute type/value
 * pairs, and converts it between BER nodes and a semicolon-separated text form. The BER and text
 * constructors fill the list, after which GetFirstOccurenceOf, ToNode and ToString only read it.
 * Text parsing puts every attribute in its own relative name, so a BER name with multi-valued
 * relative names comes back flatter after a ToString and Parse round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Security.X500
{
    using Serialization.BER;

    /// <summary>
    /// Provide a standard for identifying parties in a X509.1 certificate structure.
    /// </summary>
    public class DistinguishedName
    {
        public IEnumerable<RelativeDistinguishedName> RelativeNames { get { return _rdn; } }

        readonly List<RelativeDistinguishedName> _rdn = new List<RelativeDistinguishedName>();

        public DistinguishedName(BERNode node)
        {
            // Each child of the outer node becomes one relative name, and each of that child's
            // children becomes one attribute of it.
            foreach (var n in node.Nodes)
            {
                var n1 = new RelativeDistinguishedName();
                _rdn.Add(n1);
                foreach (var n2 in n.Nodes)
                {
                    n1.Add(new AttributeTypeAndValue(n2));
                }
            }
        }

        public DistinguishedName(byte[] dn)
            : this(BERNode.Parse(dn))
        { }

        public DistinguishedName(String text)
        {
            // Empty entries are dropped, so 'CN=a;;O=b;' yields exactly two relative names.
            string[] tags = text.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var tag in tags)
            {
                // Only parts[1] is kept as the value, so 'CN=a=b' stores 'a'; the key is trimmed
                // below but the value keeps its spaces.
                string[] parts = tag.Split(new char[] { '=' });

                if (parts.Length < 2)
                {
                    throw new Exception(string.Format("distinguished name '{0}' is malformed.", text));
                }

                var name_key = parts[0].Trim();
                // Name lookup is case-sensitive, and a key starting with a digit is read as a
                // dotted OID.
                var name_oid = AttributeNameRFC2253.GetOID(name_key);
                if (null == name_oid)
                {
                    throw new Exception(string.Format("distinguished name tag '{0}' is unknown.", parts[0]));
                }
                var name_value = parts[1];

                var rdn = new RelativeDistinguishedName();

                // An empty value makes this constructor throw ArgumentException, which is what
                // FromEmail hits for an empty address ('E=').
                rdn.Add(new AttributeTypeAndValue(name_oid, name_value));

                _rdn.Add(rdn);
            }

        }

        public static DistinguishedName Parse(string text) => new DistinguishedName(text);

        public string GetFirstOccurenceOf(string name)
        {
            foreach (var rdn in _rdn)
            {
                foreach (var av in rdn)
                {
                    // Name is the short form such as 'CN', or the dotted OID when no short form is
                    // mapped, so callers must pass that same form.
                    if (av.Name == name)
                    {
                        return av.Value;
                    }
                }
            }

            return null;
        }

        public BERNode ToNode()
        {
            var ids = new BERNode(UniversalTags.SEQUENCE);
            foreach (var rdn in _rdn)
            {
                var set = new BERNode(UniversalTags.SET_OF);
                ids.Nodes.Add(set);
                foreach (var av in rdn)
                {
                    set.Nodes.Add(av.ToNode());
                }
            }
            return ids;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var rdn in _rdn)
            {
                foreach (var av in rdn)
                {
                    if (sb.Length > 0) sb.Append(";");
                    sb.AppendFormat("{0}={1}", AttributeNameRFC2253.GetName(av.Type), av.Value);
                }
            }
            return sb.ToString();
        }

        public static DistinguishedName FromEmail(string email)
        {
            return new DistinguishedName("E="+email);
        }
    }
}
