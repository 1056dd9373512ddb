/*
 * Offers a message-only constructor and a message-and-inner constructor, where inner has no
 * default; implements IGeneralException.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class CubeStoreException : Exception, IGeneralException
    {
        public CubeStoreException( string message ) : 
            base( message )
        {
        }

        public CubeStoreException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
