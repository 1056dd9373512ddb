using System.Collections.Generic;
using System.IO;

namespace Serialization.BER
{
    /// <summary>
    /// Push writer building a node tree: WriteStartElement opens a constructed node, the Write
    /// methods add children to the open node, and WriteEndElement closes it. The first top-level
    /// node is the DocumentNode; with a stream, it is written there once it is complete.
    /// </summary>
    public class BERWriter
    {
        private readonly Stack<BERNode> _stack = new Stack<BERNode>();
        private readonly Stream _stream;

        public BERNode DocumentNode { get; private set; }

        public BERWriter()
        {
        }

        public BERWriter(Stream stream)
        {
            _stream = stream;
        }

        public void WriteStartElement(Tag tag)
        {
            var node = new BERNode(tag);
            Add(node);
            _stack.Push(node);
        }

        public void WriteStartSequence()
        {
            WriteStartElement(UniversalTags.SEQUENCE);
        }

        public void WriteEndElement()
        {
            if (0 == _stack.Count) throw new BERException("E2360-08: no open BER element to end.");
            var node = _stack.Pop();
            if (0 == _stack.Count && _stream != null) node.WriteTo(_stream);
        }

        public void WriteNode(BERNode node)
        {
            Add(node);
            if (0 == _stack.Count && _stream != null) node.WriteTo(_stream);
        }

        public void WriteUTF8String(string value, Tag tag = null) => WriteNode(BERNode.CreateUTF8String(value, tag));

        public void WriteOctetString(byte[] value, Tag tag = null) => WriteNode(BERNode.CreateOctetString(value, tag));

        public void WriteInteger(int value, Tag tag = null) => WriteNode(BERNode.CreateSignedInteger(value, tag));

        public void WriteInt64(long value, Tag tag = null) => WriteNode(BERNode.CreateSignedInteger(value, tag));

        public void WriteNull() => WriteNode(new BERNode(UniversalTags.NULL, new byte[0]));

        private void Add(BERNode node)
        {
            if (0 < _stack.Count) _stack.Peek().Nodes.Add(node);
            else if (DocumentNode == null) DocumentNode = node;
            else throw new BERException("E2360-09: a BER document has one top-level element.");
        }
    }
}
