/*
 * Message-only exception deriving directly from Exception and implementing no interface.
 */
using System;
namespace QUASADEX.Exceptions
{
    public class PrincipalPrivateKeyUnavailableException:Exception
    {
        public PrincipalPrivateKeyUnavailableException( string message )
            : base( message )
        {
        }
    }
}
