/*
 * Collects the comma-separated initializer arguments of an object-creation expression, and the
 * grammar calls AddInitializer once per element in source order.
 */
namespace QUASADEX.Language.Syntax
{
    using Common;

    using System.Collections.Generic;

    /// <summary>
    /// Represents the syntax the initializes objects for CreateObjectCommand
    /// </summary>
    [SyntaxSpecification(@"
        Argument = InitializerArgumentSyntax . AddInitializer($) . ;

        Argument { ',' Argument }
    ")]
    public class InitializerListSyntax
    {
        /// <summary>
        /// Stays null until the first initializer is added, so code reading it must handle null.
        /// </summary>
        public List<InitializerArgumentSyntax> Arguments;

        private void AddInitializer(InitializerArgumentSyntax argument)
        {
            // The list is created lazily on the first call and reused for every later element.
            Arguments = Arguments?? new List<InitializerArgumentSyntax>();
            Arguments.Add(argument);
        }
    }
}
