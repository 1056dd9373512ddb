using System;
using Common;
using QUASADEX.Interfaces;
using System.Runtime.CompilerServices;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Every message reads "failed to convert &lt;decorated argument&gt; to &lt;suffix&gt;." under
    /// the controller prefix, so the suffix should read as a target, for example "[Int32]".
    /// </summary>
    [Serializable]
    public class ControllerConversionException : ControllerException
    {
        /// <summary>
        /// Create an instance with the specified controller, argument and suffix.
        /// </summary>
        /// <param name="controller"> specifies the controller object who's conversion failed. </param>
        /// <param name="argument"> specifies the object which could not be converted.  </param>
        /// <param name="suffix">specifies the string appended to the message. </param>
        /// <example>
        ///    throw new ControllerConversionException( this, command, " for command " + command.   GetType().Name );
        /// </example>
        public ControllerConversionException( object controller, object argument, string suffix, [CallerLineNumber] int line = 0 )
           : base( controller, "failed to convert " + DecorateArgument( argument ) + " to " + suffix + ".", line )
        {
        }
            
        /// <summary>
        /// Decorates the specified argument by adding special characters depending on the argument type.
        /// </summary>
        /// <param name="argument">specifies the argument which is decorated.</param>
        /// <returns>returns the decorated argument string.</returns>
        private static string DecorateArgument( object argument )
        {
            // A null argument shows as the word null instead of failing when the argument is
            // formatted.
            if ( argument == null )
                return "null";

            // Variable identifiers are checked before the string and value-type cases, so a key
            // shows with an @ prefix, for example "variable @count".
            if ( argument is IVariableIdentifier )
                return "variable @" + ((IVariableIdentifier)argument).Key;

            // Asset identifiers show their key with a $ prefix, for example "asset $logo".
            if ( argument is IAssetIdentifier )
                return "asset $" + ((IAssetIdentifier)argument).Key;
                    
            if ( argument is string )
                return ((string)argument).Quote();

            // Value types print bare, for example 42, and every other object is wrapped in square
            // brackets.
            if ( argument.GetType().IsValueType )
                return argument.ToString();

            return "[" + argument + "]";
        }

        /// <summary>
        /// Create an instance with the specified controller, argument and type.
        /// </summary>
        /// <param name="controller"> specifies the controller object who's conversion failed. </param>
        /// <param name="argument"> specifies the object which could not be converted.  </param>
        /// <param name="totype">specifies the target type.</param>
        public ControllerConversionException( object controller, object argument, Type totype, [CallerLineNumber] int line = 0 )
            : this( controller, argument, "[" + totype.Name + "]", line )
        {
        }
    }
}
