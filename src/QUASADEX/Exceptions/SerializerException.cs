using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    [Serializable]
    public class SerializerException : Exception
    {
        /// <exclude />
        public SerializerException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
