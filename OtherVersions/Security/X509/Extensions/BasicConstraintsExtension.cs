using Security.X500;
using Common;
using Serialization.BER;

namespace Security.X509.Extensions
{
    /// <summary>
    /// Implements the X.509 certificate extension that can define whether the certificate
    /// is a CA certificate or not.
    /// </summary>
    /// <remarks>
    /// <see href="https://tools.ietf.org/html/rfc3280#section-4.2.1.10" />
    /// </remarks>
    public class BasicConstraintsExtension : EncodedExtension
    {
        public override ObjectIdentifier ID
        {
            get
            {
                return ObjectIdentifiers.BasicConstraintsExtension;
            }
        }

        /// <summary>
        /// <c>True</c>, if the certificate is a CA certificate, otherwise <c>False</c>
        /// </summary>
        public bool? IsCA { get; set; }

        /// <summary>
        /// If this instance represents a CA, the value may provide maximum counf of CA certificate in the path.
        /// </summary>
        public int? PathLength { get; set; }

        #region Construction

        /// <summary>
        /// Construct an uninitialized CA specification type.
        /// </summary>
        public BasicConstraintsExtension()
        {
        }

        #endregion
        /// <summary>
        /// Matches children by tag rather than position, so an omitted cA boolean still lets
        /// pathLen be read.
        /// </summary>
        protected override void ReadNode()
        {
            foreach (var node in Node.Nodes)
            {
                if (node.Tag == UniversalTags.BOOLEAN)
                {
                    IsCA = node.GetBooleanValue();
                }
                if (node.Tag == UniversalTags.INTEGER)
                {
                    PathLength = node.GetInt32();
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
                // The cast assumes PathLength is not negative; a negative value would wrap to a
                // large unsigned number.
                Node.Nodes.Add(BERNode.CreateUnsignedInteger((uint)PathLength.Value));
            }
        }
    }
}
