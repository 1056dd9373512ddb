namespace QUASADEX.Language.Commands
{
    using QUASADEX.Commands;
    using QUASADEX.Interfaces;
    using QUASADEX.Language.Abstract;

    using Common;
    using Common.ParserFramework;

    using System.Runtime.CompilerServices;

    /// <summary>
    /// This object represents the evaluate command, which takes its input and treats it as context, and evaluates it with resolution.
    /// </summary>
    [SyntaxSpecification(@"
        ExpressionSyntax . Argument = $ .
    ")]
    public class EvaluateCommand : LanguageCommand, ICommandWithResult, ICommandWithNoCapture, IEvaluateCommand, IExpressionFactor
    {
        public object Argument;
        /// <summary>
        /// False unless set elsewhere; it is never set in this class.
        /// </summary>
        public bool AllowMultiple;

        /// <summary>
        /// This Parameterless Constructor.
        /// </summary>
        public EvaluateCommand()
        {
        }

        /// <summary>
        /// Used when the expression is wrapped in code rather than parsed.
        /// </summary>
        public EvaluateCommand(object argument)
        {
            Argument = argument;
        }
    }
}
