using System;
using System.IO;

namespace DRATAVEL.Data
{
    /// <summary>
    /// PUT request: the content stream and its parameters.
    /// </summary>
    public class PutRequest
    {
        [NonSerialized]
        public Stream Content;

        public PutParameters Parameters;
    }
}
