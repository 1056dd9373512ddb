/*
 * Bare key record: id bytes, an algorithm object, a private-part flag and raw key bytes.
 */
using Serialization;
namespace Security
{
    public class Key
    {
        public byte[] ID;
        public object Algorithm;
        public bool HasPrivate;
        public byte[] RawData;
    }
}
