/*
 * Wraps a required inner exception with a message and implements IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class CubeContingentSearchException : Exception, IGeneralException
    {
        public CubeContingentSearchException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}
