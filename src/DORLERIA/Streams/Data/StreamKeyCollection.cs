using System.Collections.Generic;

namespace DORLERIA.Streams.Data
{
    /// <summary>
    /// The stream keys (digests) a set of locators or stream infos expands to.
    /// </summary>
    public class StreamKeyCollection
    {
        public List<byte[]> StreamKeys = new List<byte[]>();
    }
}
