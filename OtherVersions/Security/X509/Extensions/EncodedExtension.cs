using Serialization.BER;
using System.Security.Cryptography.X509Certificates;

namespace Security.X509.Extensions
{
    /// <summary>
    /// Implements an X.509 certificate extension that encodes its data into an
    /// ASN.1 DER based structure.
    /// </summary>
    public abstract class EncodedExtension : ExtensionBase
    {
        /// <summary>
        /// Gets the BER based encoded node.
        /// </summary>
        public BERNode Node { get; protected set; } = null;

        #region Methods of System.Security.Cryptography.X509Certificates.X509Extension override

        /// <summary>
        /// Gets or sets the raw data of this extension.
        /// </summary>
        public override byte[] RawData
        {
            get
            {
                // Every read re-encodes from the current properties, so changes made after the
                // last read still show up.
                WriteNode();
                return Node.GetOuterBytes();
            }
            set
            {
                // Parses and then hands off to ReadNode; the base ReadNode ignores the content.
                Node = BERNode.Parse(value);
                ReadNode();
            }
        }

        #endregion
        protected abstract void WriteNode();

        protected virtual void ReadNode()
        {
        }
    }
}
