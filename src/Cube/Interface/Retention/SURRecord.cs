using Serialization.NBCompact;

namespace Cube.Interface.Retention
{
    /// <summary>
    /// Represents Base Class of SUR entries.
    /// </summary>
    public abstract class SURRecord : NBCompactRecord
    {
    }

    /// <summary>
    /// Represents Base Class of SURs that shall be signed.
    /// </summary>
    public abstract class SURSignatureRecord : SURRecord
    {
        /// <summary>
        /// This is the data covered by the signature for records of this kind.
        /// </summary>
        public byte[] VerifyData;
    }

    /// <summary>
    /// Reports particle retention data.
    /// </summary>
    public abstract class SURRetention : SURRecord
    {
        /// <summary>
        /// Short field names are kept as they are; these fields are shared by the retention start
        /// and end records.
        /// </summary>
        public long T0;         
        public int D;         
        public long CW;         
        public int PAID;         
        public int QR;        
        public byte[] ML;
    }
}
