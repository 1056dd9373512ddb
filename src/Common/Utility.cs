using System;
using System.IO;

namespace Common
{
    public static partial class Utility
    {
        /// <summary>
        /// The bytes a writer produces into a fresh memory stream.
        /// </summary>
        public static byte[] GetOuterBytes(Action<Stream> write)
        {
            using (var stream = new MemoryStream())
            {
                write(stream);
                return stream.ToArray();
            }
        }
    }
}
