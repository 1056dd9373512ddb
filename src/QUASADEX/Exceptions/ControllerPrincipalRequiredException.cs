/*
 * The compiler fills line with the throw site's line number; a null controller fails in the base
 * constructor when its type is read.
 */
using System.Runtime.CompilerServices;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ControllerPrincipalRequiredException : ControllerException
    {
        public ControllerPrincipalRequiredException( object controller, string message, [CallerLineNumber] int line = 0 )
            : base( controller, message, line )
        {
        }
    }
}
