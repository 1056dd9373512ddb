using System;
using System.Runtime.CompilerServices;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Base for controller errors; the message always begins with the controller's type name.
    /// </summary>
    [Serializable]
    public abstract class ControllerException : Exception
    {
        /// <summary>
        /// Creates an instance with the specified controller and message.
        /// </summary>
        /// <param name="controller">specifies the controller who's converting failed. </param>
        /// <param name="message"> contains the error message. </param>
        /// <remarks>
        /// Constructs a message in the following form:
        /// <![CDATA[controller [<controller type>@<line>] <message>]]>
        /// </remarks>
        public ControllerException( object controller, string message, [CallerLineNumber] int line = 0 )
            : base( "controller [" + controller.GetType().Name + (line != 0 ? "@" + line : "") + "] " + message )
        {
        }
    }
}
