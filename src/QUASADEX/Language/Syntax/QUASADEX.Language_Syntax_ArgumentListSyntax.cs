/*
 * The grammar parses comma-separated arguments and calls AddArgument for each one, so Arguments
 * holds them in source order; "a, b" yields two entries.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Language.Abstract;

namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// Represents a list of arguments passed to a function.
    /// </summary>
    [SyntaxSpecification(
@"
        Argument = ArgumentSyntax . AddArgument($) . ;

        Argument { ',' Argument }
    "
    )]
    public class ArgumentListSyntax
            : IArgumentListSyntax
    {
        private void AddArgument(ArgumentSyntax argument)
        {
            Arguments.Add(argument);
        }

        /// <summary>
        /// Public and mutable; starts as an empty list rather than null.
        /// </summary>
        public List<ArgumentSyntax> Arguments = new List<ArgumentSyntax>();
    }
}
