using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ObjectReferenceException : Exception
    {
        /// <exclude/>
        public ObjectReferenceException( string message )
            : base( message )
        {
        }

    }
}
