/*
 * Represents one GeneralName as a context-specific tag and a value that is either a string or a
 * DistinguishedName. Instances come from a decoded BER node, a URI, or a kind with text. FromNode
 * reads a node into both fields and ToNode writes them back, so the value's runtime type set on
 * the way in decides how the name is encoded on the way out.
 */
using Common;
using Serialization.BER;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.X500
{
    // this encapsulate the names used as data values within retained objects.
    // typically a compatible certificate extension will identify a General Name.
    // this structure only applies to the context specific tags.

    public class GeneralName
    {
        /// <summary>
        /// _tag keeps the decoded or built tag so that string values are re-encoded with the same
        /// tag; the runtime type of _value picks the ToNode branch.
        /// </summary>
        Tag _tag; Object _value;

        public GeneralName(BERNode node)
        {
            FromNode(node);
        }

        public GeneralName(Uri uri)
        {
            // A URI is stored as text under context-specific tag number 6, the
            // uniformResourceIdentifier kind.
            _tag = new X690Tag(TagClass.context_specific, false, (int) GeneralNameKind.uniformResourceIdentifier);
            _value = uri.ToString();
        }

        public GeneralName(GeneralNameKind kind, string text)
        {
            _tag = new X690Tag(TagClass.context_specific, false, (int)kind);
            _value = text;
        }

        public override string ToString()
        {
            return (_value.ToString());
        }

        public void FromNode(BERNode node)
        {
            if (!(node.Tag.Class == TagClass.context_specific))
            {
                throw new Exception("E2109-01: expected context specific tag.");
            }

            // The tag is stored before the number is checked, so an unsupported number throws
            // below after _tag has already been replaced.
            _tag = node.Tag;

            // the node tag contains the type of general name.
            switch (node.Tag.Number)
            {
                // Tags 1, 2, 3 and 6 are all read as UTF-8 text, so ToNode writes each of them
                // back as a string under the stored tag.
                case (int)GeneralNameKind.rfc822Name:
                case (int)GeneralNameKind.dNSName:
                case (int)GeneralNameKind.x400Address:
                case (int)GeneralNameKind.uniformResourceIdentifier:
                    _value = node.GetUTF8String();
                    break;

                case (int)GeneralNameKind.directoryName:
                    // A directory name wraps a Name, so the value is parsed from the node's first
                    // child, for example the inner SEQUENCE of a [4] node.
                    _value = new DistinguishedName(node.Nodes[0]);
                    break;

                // Tags 5, 7 and 8, and any other number, throw here.
                default:
                    throw new NotImplementedException(String.Format("general name tag {0} is not supported.", node.Tag.Number));
            }
        }

        public BERNode ToNode()
        {
            if (_value is String)
            {
                return (new BERNode (_tag, (_value as String ?? String.Empty).ToUTF8()));
            }
            else
            if (_value is DistinguishedName)
            {
                // Directory names are wrapped again under tag 4 around the name's own encoding
                // instead of reusing _tag.
                return (BERNode.CreateContextSpecific((int)GeneralNameKind.directoryName, (_value as DistinguishedName)?.ToNode()));
            }
            else
            {
                // Reached when _value is null or of any other type.
                throw new ArgumentException("E2109-02: cannot convert [" + (_value?.ToString()) + "]." );
            }

        }
    }
}
