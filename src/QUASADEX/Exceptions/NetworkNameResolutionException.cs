using System;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Thrown when a network name resolution fails.
    /// </summary>
    /// <example>
    /// try
    /// {
    ///     IPAddress.Parse("");
    /// }
    /// catch ( Exception ex )
    /// {
    ///     throw new NetworkNameResolutionException( "IPAddress.Parse", ex );
    /// }
    /// </example>
    public class NetworkNameResolutionException : Exception
    {
        /// <summary>
        /// Gets the name of the method which participate in the name resolution.
        /// </summary>
        public string Name { get; }

        /// <exclude/>
        public NetworkNameResolutionException( string message )
            : base( message )
        {
        }

        /// <exclude/>
        public NetworkNameResolutionException( string message, Exception inner ) :
            base( message, inner )
        {
        }

        /// <exclude/>
        public NetworkNameResolutionException( string name, string message, Exception inner = null )
             : base( message, inner )
        {
            // Only this constructor sets Name; the other two leave it null, for example Name is
            // "IPAddress.Parse" only when it was passed in here.
            Name = name;
        }
    }
}
