/*
 * Wraps an optional inner exception, which defaults to null, with a message and implements
 * IGeneralException.
 */
using System;
using QUASADEX.Interfaces;
namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class CubeOpenException : Exception, IGeneralException
    {
        public CubeOpenException( string message, Exception inner = null )
            : base( message, inner )
        {
        }
    }
}
