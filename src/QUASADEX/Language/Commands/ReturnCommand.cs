namespace QUASADEX.Language.Commands
{
    using QUASADEX.Commands;
    using QUASADEX.Interfaces;

    using Common;

    using System.Linq;

    /// <summary>
    /// This command instance represents a return from a procedure function instance.
    /// </summary>
    [SyntaxSpecification( @"
        Result = 
        (
            identifier-with-suffix . AddArgument(Translate($)) .
        |
            ICommandWithResult . AddArgument($) .
        );

        Result { ',' Result }
    ")]
    public class ReturnCommand : LanguageCommand, ICommandWithResult
    {
        void AddArgument(object argument)
        {
            // Concat keeps duplicates, so returning the same object twice keeps both copies.
            Arguments = Arguments.Concat(new[] { argument }).ToArray();
        }

        /// <summary>
        /// This is the content of the command, i.e. what used to be on the stack are placed here.
        /// </summary>
        public object[] Arguments = new object[0];
    }
}
