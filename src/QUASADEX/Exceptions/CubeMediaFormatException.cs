/*
 * Carries only the message given to its single constructor.
 */
using System;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class CubeMediaFormatException : Exception
    {
        public CubeMediaFormatException( string message )
            : base( message )
        {
        }
    }
}
