namespace Cube.Interface
{
    /// <summary>
    /// Data is null for a default instance and is not initialised to an empty array.
    /// </summary>
    public class StreamDigestCollection
    {
        /// <summary>
        /// Encodes an empty digest collection.
        /// </summary>
        public StreamDigestCollection() { }

        /// <summary>
        /// Gets or sets digest collection data.
        /// </summary>
        public byte[] Data;
    }
}
