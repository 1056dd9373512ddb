/*
 * Internal wrapper whose message is always the fixed text "media is unavailable." around the given
 * inner exception.
 */
using System;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    internal class CubeMediaUnavailableException : Exception
    {
        public CubeMediaUnavailableException( Exception inner )
            : base( "media is unavailable.", inner )
        {
        }
    }

}
