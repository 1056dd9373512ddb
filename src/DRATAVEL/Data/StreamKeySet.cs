using System.Collections.Generic;

namespace DRATAVEL.Data
{
    /// <summary>
    /// A set of stream (content) keys.
    /// </summary>
    public class StreamKeySet
    {
        public List<byte[]> StreamKeys;

        public StreamKeySet WithStreamKey(byte[] key)
        {
            StreamKeys = StreamKeys ?? new List<byte[]>();
            StreamKeys.Add(key);
            return this;
        }

        public StreamKeySet WithStreamKeys(IEnumerable<byte[]> keys)
        {
            StreamKeys = StreamKeys ?? new List<byte[]>();
            StreamKeys.AddRange(keys);
            return this;
        }
    }
}
