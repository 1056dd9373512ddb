/*
 * Models an X.500 name as an ordered list of RelativeDistinguishedName sets of
 * AttributeTypeAndValue pairs. It is built from a BER SEQUENCE OF SET node, from encoded bytes, or
 * from the semicolon-separated text that ToString produces, and ToNode writes back the same
 * SEQUENCE and SET structure.
 */
using System;
using Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Serialization;
using Serialization.BER;

namespace Security.X500
{
    public class DistinguishedName
    {
		public IEnumerable<RelativeDistinguishedName> RelativeNames { get { return _rdn; } }

		private readonly List<RelativeDistinguishedName> _rdn = new List<RelativeDistinguishedName>();
		
		public DistinguishedName(BERNode node)
		{
			foreach (var child in node.Nodes)
			{
				var arn = new RelativeDistinguishedName();
				_rdn.Add(arn);
				foreach (var rdnsubnode in child.Nodes)
				{
					arn.Add(new AttributeTypeAndValue(rdnsubnode));
				}
			}
		}

		public DistinguishedName(byte[] dn)
			: this(BERNode.Parse(dn))
		{
		}

		/// <summary>
		/// Builds a distinguished name from the string returned by ToString().
		/// </summary>
		/// <param name="text"></param>
		public DistinguishedName(string text)
		{
			// RFC2253 separates components by ';'
			string[] parts = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (string part in parts)
			{
				// Only subparts[1] is kept as the value, so "CN=a=b" gives CN with value "a".
				string[] subparts = part.Split(new char[] { '=' });
				if (subparts.Length < 2)
					throw new Exception(string.Format("distinguished name '{0}' is malformed.", text));
				// Only the name is trimmed: "CN = x" gives name "CN" and value " x".
				string name = subparts[0].Trim();

				ObjectIdentifier oid = AttributeNameRFC2253.GetOID(name);
				if (null == oid)
					throw new Exception(string.Format("distinguished name tag '{0}' is unknown.", subparts[0]));

				// The text form yields one single-attribute set per component, so a
				// multi-attribute set read from BER becomes several sets after a ToString and
				// Parse round trip.
				var arn = new RelativeDistinguishedName();
				arn.Add(new AttributeTypeAndValue(oid, subparts[1]));
				_rdn.Add(arn);
			}
		}

		public static DistinguishedName Parse(string text)
		{
			return new DistinguishedName(text);
		}

		/// <summary>
		/// Gets value of first occurence of named element.
		/// e.g. "CN"
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>

		public string GetFirstOccurenceOf(string name)
		{
			foreach (var rdn in _rdn)
			{
				foreach (var entity in rdn)
				{
					// Matching uses AttributeNameRFC2253 short names, so an unmapped attribute
					// matches only by its OID text.
					if (entity.Name == name)
						return entity.Value;
				}
			}
			return null;
		}

		public BERNode ToNode()
		{
			var node = new BERNode(UniversalTags.SEQUENCE);
			foreach (var arn in _rdn)
			{
				var set = new BERNode(UniversalTags.SET_OF);
				node.Nodes.Add(set);
				foreach (var utf8 in arn)
				{
					set.Nodes.Add(utf8.ToNode());
				}
			}
			return node;
		}

		public override string ToString()
		{
			var text = new StringBuilder();
			foreach (var arn in _rdn)
			{
				foreach (var atav in arn)
				{
					if (text.Length > 0)
						text.Append(";");
					text.AppendFormat("{0}={1}", AttributeNameRFC2253.GetName(atav.Type), atav.Value);
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// E maps to the email attribute OID, giving a one-component name; an empty email produces
		/// "E=", whose empty value makes AttributeTypeAndValue throw.
		/// </summary>
		public static DistinguishedName FromEmail(string email) { return new DistinguishedName("E=" + email); }
	}
}
