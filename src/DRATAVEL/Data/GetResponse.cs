using System;
using System.IO;

namespace DRATAVEL.Data
{
    /// <summary>
    /// GET response: the content stream.
    /// </summary>
    public class GetResponse
    {
        [NonSerialized]
        public Stream Content;
    }
}
