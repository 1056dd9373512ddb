/*
 * Collects print arguments in parse order through WithArgument, from expressions, handles or
 * command results, plus an optional TO destination. Because the clause repeats, arguments
 * accumulate while a later TO replaces an earlier destination.
 */
using System.Collections.Generic;
using QUASADEX.Attributes; 
using QUASADEX.Interfaces;    
using QUASADEX.Language.Commands;

using Common;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        {
            ExpressionSyntax . WithArgument($) .
        |   
            HANDLE HandleSpecifier . WithArgument($) .
        |
            FROM ICommandWithResult . WithArgument($) . 
        |
            TO NamespacePathSpecifier . Destination = $ .
        }
        
    ")]
    public class PrintCommand :LanguageCommand, ICommandWithNoCapture
    {
        protected PrintCommand WithArgument(object argument)
        {
            this.Arguments.Add(argument);
            return this;
        }

        /// <summary>
        /// Created at declaration, so a print with no arguments has an empty list, not null.
        /// </summary>
        public List<object> Arguments = new List<object>();
        public object Destination;
    }
}
