using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ObjectReferenceInvalidException : Exception
    {
        /// <exclude/>
        public ObjectReferenceInvalidException( string message )
            : base( message )
        {
        }
    }
}
