using System;
namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Specifies that an operation did not complete successful because of invalid parameters.
    /// </summary>
    public class OperationArgumentException : ArgumentException
    {
        /// <exclude/>
        public OperationArgumentException( object op, string message, Exception inner = null )
            : base( "Operation [" + op + "] " + message, inner )
        {
        }
    }
}
