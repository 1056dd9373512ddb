/*
 * Ordered child list of a constructed node, with encoding helpers added: EncodedLength sums the
 * children's full TLV sizes, WriteTo writes them back to back, and GetOuterBytes hands WriteTo to
 * Common.Utility.GetOuterBytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Serialization.BER
{
    public class BERNodeCollection : List<BERNode>
    {
        public int EncodedLength { get { return this.Sum(node => node.EncodedLength); } }

        public BERNodeCollection() : base() { }
        public BERNodeCollection(IEnumerable<BERNode> nodes) : base(nodes) { }

        public void WriteTo(Stream s)
        {
            foreach (var node in this)
            {
                node.WriteTo(s);
            }
        }
        public byte[] GetOuterBytes()
        {
            return Common.Utility.GetOuterBytes(this.WriteTo);
        }
        /// <summary>
        /// Returns the first child whose tag class and number match, or null if none does; the
        /// constructed bit is not compared.
        /// </summary>
        public BERNode Lookup(int number, TagClass cls = TagClass.CONTEXT)
        {
            foreach (var node in this)
            {
                if (node.Tag.Class == cls && node.Tag.Number == number)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
