/*
 * Keeps an extension's value as a BER node, re-encoding it from the subclass properties on each
 * RawData read and parsing it back on each write.
 */
using Serialization.BER;

namespace Security.X509.Extensions
{
    public abstract class EncodedExtension : ExtensionBase
    {
        public BERNode Node { get; protected set; }

        public override byte[] RawData
        {
            get
            {
                WriteNode();
                return Node.GetOuterBytes();
            }
            set
            {
                Node = BERNode.Parse(value);
                ReadNode();
            }
        }

        protected abstract void WriteNode();

        protected virtual void ReadNode() {}
    }
}
