/*
 * Wraps a required inner exception with a message; the inner exception has no default, and the
 * class implements IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class IdentityOpenException : Exception, IGeneralException
    {
        public IdentityOpenException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
