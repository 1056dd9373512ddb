using System;
using System.Runtime.CompilerServices;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude/>
    public class ConversionRuleException : ControllerException
    {
        /// <summary>
        /// Create an instance with the specified controller, argument and suffix.
        /// </summary>
        /// <param name="controller"> specifies the controller object who's conversion failed. </param>
        /// <param name="argument"> specifies the object which could not be converted.  </param>
        /// <example>
        ///    throw new ConversionRuleException( this, command, " for command " + command.   GetType().Name );
        /// </example>
        public ConversionRuleException( object controller, object argument, string suffix, [CallerLineNumber] int line = 0 )
            : base( controller, "failed to convert " + DecorateArgument( argument ) + " to " + suffix + ".", line )
        {
        }

        /// <summary>
        /// Create an instance with the specified controller, argument and type.
        /// </summary>
        /// <param name="controller"> specifies the controller object who's conversion failed. </param>
        /// <param name="argument"> specifies the object which could not be converted.  </param>
        /// <param name="totype">specifies the target type.</param>
        public ConversionRuleException( object controller, object argument, Type totype, [CallerLineNumber] int line = 0 )
            : this( controller, argument, "[" + totype.Name + "]", line )
        {
        }

        /// <summary>
        /// Decorates the specified argument by adding special characters depending on the argument type.
        /// </summary>
        /// <param name="argument">specifies the argument which is decorated.</param>
        /// <returns>returns the decorated argument string.</returns>
        private static string DecorateArgument( object argument )
        {
            // Unlike the ControllerConversionException version, value types and variable
            // identifiers go in brackets here.
            if ( argument == null )
                return "null";

            // Asset identifiers and strings are put in single quotes using ToString, for example
            // 'logo'.
            if ( argument is IAssetIdentifier ||
                 argument is string )
                return "'" + argument + "'";

            // Every other object, value types included, shows in square brackets, for example
            // [42].
            return "[" + argument + "]";
        }
    }
}
