using Common;

namespace Cube.Interface
{
    /// <summary>
    /// Identifies declared signature around attachment record. 
    /// </summary>
    [IncludeType(typeof(SignatureType))]
    public class AttachmentSignature
    {
        /// <summary>
        /// Gets or sets signature type code.
        /// </summary>
        public int SignatureType;

        /// <summary>
        /// Gets or sets signer identifier.
        /// </summary>
        public string Signer;

        /// <summary>
        /// Gets or sets data being signed.
        /// </summary>
        public byte[] VerifyData;
    }
}
