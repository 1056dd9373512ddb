/*
 * Reports a controller failure; the base prefixes the message with the controller's type name and,
 * when nonzero, the calling line.
 */
using System.Runtime.CompilerServices;

namespace QUASADEX.Exceptions
{
    public class ControllerOperationException : ControllerException
    {
        public ControllerOperationException( object controller, string message, [CallerLineNumber] int line =0 )
            : base( controller, message, line )
        {
        }
    }
}
