using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class NamespaceTraverseException : Exception
    {
        /// <exclude />
        public NamespaceTraverseException( string message )
            : base( message )
        {
        }
    }
}
