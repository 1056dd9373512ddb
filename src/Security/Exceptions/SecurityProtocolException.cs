/*
 * Exception that carries only a message, with no inner exception.
 */
using System;
namespace Security.Exceptions
{
    public class SecurityProtocolException: Exception
    {
        public SecurityProtocolException( string message ): base( message )
        {
        }
    }
}
