/*
 * Pairs an attribute OID with a string value and converts it to and from the BER form SEQUENCE {
 * OID, UTF8String }. The node constructor takes child 0 as the OID and decodes child 1's bytes as
 * UTF-8 whatever their tag, and Name maps the OID to a short name through AttributeNameRFC2253.
 */
using System;
using System.Text;
using Common;
using Serialization.BER;

namespace Security.X500
{
	/// <summary>
	/// ATAV is &lt;oid, value&gt; whose value is UTF-8 encoded.
	/// </summary>
	public class AttributeTypeAndValue
	{
		public AttributeTypeAndValue(BERNode node)
		{
			this.Type = new ObjectIdentifier(node.Nodes[0].Value);
			this.Value = Encoding.UTF8.GetString(node.Nodes[1].Value);
		}

		public AttributeTypeAndValue(ObjectIdentifier oid, string value)
		{
			// Null or empty text throws ArgumentException; the string-OID constructor passes
			// through this check as well.
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException();
			this.Type = oid;
			this.Value = value;
		}

		public AttributeTypeAndValue(string soid, string value)
			: this(ObjectIdentifier.Parse(soid), value)
		{
		}

		public ObjectIdentifier Type { get; set; }

		public string Value { get; set; }

		public string Name
		{
			get { return AttributeNameRFC2253.GetName(this.Type); }
		}

		public BERNode ToNode()
		{
			var node = new BERNode(UniversalTags.SEQUENCE);
			node.Nodes.Add(new BERNode(this.Type));
			node.Nodes.Add(new BERNode(UniversalTags.UTF8String, Encoding.UTF8.GetBytes(this.Value)));
			return node;
		}
	}
}
