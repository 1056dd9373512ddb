using Common;
using Serialization.BER;
using Security.X500;

namespace Security.X509.Extensions
{
    /// <summary>
    /// The basic constraints extension identifies whether the subject of the certificate is a CA and the maximum depth of valid certification paths that include this certificate.
    /// </summary>
    public class BasicConstraintsExtension : EncodedExtension
    {
        public override ObjectIdentifier ID
        {
            get { return ObjectIdentifiers.BasicConstraintsExtension; }
        }

        /// <summary>
        /// Nullable, so an unset value is left out when encoding, not written as false or zero.
        /// </summary>
        public bool? IsCA { get; set; }

        public int? PathLength { get; set; }


        protected override void ReadNode()
        {
            foreach (var e in Node.Nodes)
            {
                // Children are matched by tag, not position, so either field may be missing.
                if ((GenericTag)e.Tag == UniversalTags.BOOLEAN)
                {
                    IsCA = e.GetBooleanValue();
                }
                
                if ((GenericTag)e.Tag == UniversalTags.INTEGER)
                {
                    PathLength = e.GetInt32();
                }
            }
        }

        protected override void WriteNode()
        {
            Node = BERNode.CreateSequence();

            if (IsCA.HasValue)
            {
                Node.Nodes.Add(BERNode.CreateBoolean(IsCA.Value));
            }

            if (PathLength.HasValue)
            {
                // The cast to uint turns a negative path length into a large value.
                Node.Nodes.Add(BERNode.CreateUnsignedInteger((uint)PathLength.Value));
            }
        }
    }
}
