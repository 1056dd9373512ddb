using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when an operation to modify a stream has failed. 
    /// </summary>
    public class ModifiedStreamException : Exception
    {
        /// <exclude/>
        public ModifiedStreamException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
