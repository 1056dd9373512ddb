using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a domain strategy failed to identify a controller for a given command.
    /// </summary>
    public class DomainStrategyException : Exception
    {
        /// <exclude/>
        public DomainStrategyException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
