/*
 * Always takes an inner exception; the constructor gives it no default value.
 */
using System;
namespace QUASADEX.Exceptions
{
    public class LogReadingException : Exception
    {
        public LogReadingException( string message, Exception inner ) :
            base( message, inner )
        {
        }
    }
}
