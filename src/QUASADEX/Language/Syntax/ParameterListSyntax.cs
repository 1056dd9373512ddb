/*
 * Holds parameter declarations in source order, and code can build a list by chaining
 * WithParameter calls.
 */
namespace QUASADEX.Language.Syntax
{
    using Common;

    using System.Collections.Generic;

    /// <summary>
    /// This represents a comma separated list of parameter declarations.
    /// </summary>
    [SyntaxSpecification(@"
        Element = ParameterSyntax . AddParameter($) . ;

        Element { ',' Element }
    ")]
    public class ParameterListSyntax
    {
        public ParameterListSyntax WithParameter(ParameterSyntax p)
        {
            // The field already starts as an empty list, so this guard only matters if Parameters
            // was later set to null.
            Parameters = Parameters ?? new List<ParameterSyntax>();
            Parameters.Add(p);

            return this;
        }

        public List<ParameterSyntax> Parameters = new List<ParameterSyntax>();
    }
}
