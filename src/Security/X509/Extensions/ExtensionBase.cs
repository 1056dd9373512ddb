/*
 * Base for certificate extensions; ToNode wraps any subclass's ID, criticality and RawData into an
 * Extension SEQUENCE.
 */
using Common;
using Security.Interfaces.Certificates;
using Serialization.BER;

namespace Security.X509.Extensions
{
    /// <summary>
    /// Represents a single extension entry in the tobesigned frame.
    /// </summary>
    public abstract class ExtensionBase : ICertificateExtension
    {
        public abstract ObjectIdentifier ID { get; }
        public virtual bool Critical { get; set; }
        public virtual string DisplayName { get; set; }
        public abstract byte[] RawData { get; set; }

        public BERNode ToNode()
        {
            var node = BERNode.CreateSequence();
            node.Nodes.Add(BERNode.CreateObjectIdentifier(ID));

            // The critical flag is written only when true, since DER leaves out a BOOLEAN equal to
            // its default FALSE.
            if (Critical)
                node.Nodes.Add(BERNode.CreateBoolean(true));

            node.Nodes.Add(BERNode.CreateOctetString(RawData, null));
            return node;
            
        }
    }
}
