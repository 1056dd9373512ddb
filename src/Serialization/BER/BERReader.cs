/*
 * Pull reader that walks a BERNode tree in document order, one element per Read call. Each stack
 * level holds an enumerator over one list of siblings. Reading a constructed element pushes an
 * enumerator over its children, and exhausting a level pops it and returns Tag.EndTag, so callers
 * see start and end markers much like an XML reader. The typed Read* helpers go through Read(tag),
 * which checks the tag, and then decode the current node's content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Serialization.BER
{
    public class BERReader
    {
        private System.Collections.Generic.Stack<StackEntry> _stack = new Stack<StackEntry>();
        private BERNode _currentnode = null;
        /// <summary>
        /// True when reading a caller-supplied sibling list rather than a single document root;
        /// this changes the stack depth at which the document ends.
        /// </summary>
        private bool _isfragment = false;

        public bool EndOfDocument { get; private set; }
        public bool UseObjectTags { get; set; }
        public BERNode DocumentNode { get; private set; }
        public BERNode Node { get => _currentnode; }

        StackEntry Top { get => _stack.Peek(); }

        public BERReader(BERNode node)
        {
            DocumentNode = node;
            _isfragment = false;
            // The root is wrapped in a one-item list so that the first Read returns the root
            // itself.
            _stack.Push(new StackEntry(new[] { node }.ToList()));
        }
        public BERReader(IEnumerable<BERNode> nodes)
        {
            _isfragment = true;
            _stack.Push(new StackEntry(nodes));
        }
        public BERReader(byte[] data)
        {
            ConstructLoad(data);
        }
        public BERReader(System.IO.Stream stream)
        {
            // Copies the stream from its current position to the end before parsing.
            var mstream = new System.IO.MemoryStream();
            stream.CopyTo(mstream);
            ConstructLoad(mstream.ToArray());
        }
        private void ConstructLoad(byte[] data)
        {
            _isfragment = false;
            var node = DocumentNode = BERNode.Parse(data);
            _stack.Push(new StackEntry(new[] { node }.ToList()));
        }

        public Tag Read()
        {
            if (EndOfDocument) throw new BERException("read past end of document.");

            // Example: for a document whose root SEQUENCE holds one INTEGER, the reads return
            // SEQUENCE (pushing depth 2), then INTEGER, then EndTag when the children run out. At
            // depth 2 that sets EndOfDocument, so the outer one-item list is never read, and a
            // further Read throws. For a fragment, the flag is set when the top-level list itself
            // runs out.
            if (!Top.Enumerator.MoveNext())
            {
                _currentnode = null;

                if (!(_stack.Count > ((_isfragment) ? 1 : 2))) EndOfDocument = true; // this is a bit tricky. if you add a node to the top node in the constructor, it will never be empty.
                _stack.Pop();

                return Tag.EndTag;
            }
            // The current node is the element just returned; it stays null after an EndTag.
            var node = _currentnode = Top.Enumerator.Current;

            if (node.Tag.IsConstructed)
            {
                _stack.Push(new StackEntry(node));
            }
            return node.Tag;

        }
        public BERNode Read(Tag tag)
        {
            var nextTag = Read();
            // On a match this returns Node, which is null when the expected tag is Tag.EndTag.
            if (tag != nextTag) throw new BERException("E2360-07: expected tag " + tag + ", found " + nextTag);
            return Node;
        }
        public void Skip()
        {
            // Pops the innermost level without reading it. Right after Read returns a constructed
            // tag, this discards that element's children, and no EndTag is returned for it.
            // EndOfDocument is not updated here.
            _stack.Pop();
        }
        public void ReadEndElement()
        {
            Read(Tag.EndTag);
        }
        public void ReadStartSequence()
        {
            Read(UniversalTags.SEQUENCE);
        }
        public string ReadUTF8String(Tag tag = null)
        {
            if (null == tag) tag = UniversalTags.UTF8String;
            var node = Read(tag);
            return node.GetUTF8String();
        }
        public byte[] ReadOctetString(Tag tag = null)
        {
            tag = tag ?? UniversalTags.OCTET_STRING;
            return Read(tag).Value;
        }
        public Common.ObjectIdentifier ReadObjectIdentifier(Tag tag = null)
        {
            tag = tag ?? UniversalTags.OBJECT_IDENTIFIER;
            var v = Read(tag).Value;
            return new Common.ObjectIdentifier(v);
        }
        public int ReadInt32(Tag tag = null)
        {
            if (null == tag) tag = UniversalTags.INTEGER;
            return Read(tag).GetInt32();
        }
        public Int64 ReadInt64(Tag tag = null)
        {
            if (null == tag) tag = UniversalTags.INTEGER;
            return Read(tag).GetInt64();
        }
        public UInt64 ReadUInt64(Tag tag = null)
        {
            if (null == tag) tag = UniversalTags.INTEGER;
            return Read(tag).GetUInt64();
        }

        /// <summary>
        /// One stack level; the node overload enumerates the live Nodes list of a constructed
        /// element.
        /// </summary>
        private class StackEntry
        {
            public IEnumerator<BERNode> Enumerator;
            public StackEntry(IEnumerable<BERNode> nodes) { Enumerator = nodes.GetEnumerator(); }
            public StackEntry(BERNode node) { Enumerator = node.Nodes.GetEnumerator(); }
        }
    }
}
