/*
 * Represents one GeneralName choice as its context-specific tag plus a value that is either a
 * string or a DistinguishedName. FromNode decodes tags 1, 2, 3 and 6 as UTF-8 text and tag 4 as a
 * directory name, throwing for any other tag. ToNode writes strings back under the stored tag and
 * wraps distinguished names in context tag 4.
 */
using System;
using System.Net.Mail;
using Common;
using Serialization.BER;

namespace Security.X500
{
	public class GeneralName
    {
		public GeneralName(BERNode node)
		{
			this.FromNode(node);
		}

		public GeneralName(Uri uri)
		{
			// Tag number 6 is the uniformResourceIdentifier choice listed in FromNode.
			_tag = new X690Tag(TagClass.ContextSpecific, false, 6);
			_value = uri.ToString();
		}

		public GeneralName(GeneralNameKind kind, string text)
		{
			_tag = new X690Tag(TagClass.ContextSpecific, false, (int)kind);
			_value = text;
		}

		public override string ToString()
		{
			return _value.ToString();
		}

		public void FromNode(BERNode node)
		{
			// GeneralName ::= CHOICE {
			//       otherName
			//            [0] OtherName,
			//       rfc822Name
			//            [1] IA5String,
			//       dNSName
			//            [2] IA5String,
			//       x400Address
			//            [3] ORAddress,
			//       directoryName
			//            [4] Name,
			//       ediPartyName
			//            [5] EDIPartyName,
			//       uniformResourceIdentifier
			//            [6] IA5String,
			//       iPAddress
			//            [7] OCTET STRING,

			if (node.Tag.Class != TagClass.ContextSpecific)
				throw new Exception("E2109-01: expected context specific tag.");

			_tag = node.Tag;
			switch (node.Tag.Number)
			{
				case 1: // rfc822Name
				case 2: // dNSName
				case 3: // x400Address
				case 6: // uniformResourceIdentifier
					_value = node.GetUTF8String();
					break;
				case 4: // directoryName
					// The Name is read from the first child, because the [4] node wraps it rather
					// than being the Name itself.
					_value = new DistinguishedName(node.Nodes[0]);
					break;
				default:
					throw new NotImplementedException(string.Format("general name tag {0} is not supported.", node.Tag.Number));
			}
		}

		public BERNode ToNode()
		{
			if (_value is string)
				return new BERNode(_tag, (_value as string).ToUTF8());
			else if (_value is DistinguishedName)
				return BERNode.CreateContextSpecific(4, (_value as DistinguishedName).ToNode());
			else
				throw new ArgumentException("E2109-02: cannot convert [" + _value?.ToString() + "].");
		}

		private Tag _tag;
		private object _value;
	}
}
