/*
 * Wraps one parsed label as a session search argument.
 */
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification(@"
        LabelSyntax . Argument = $ .
    ")]
    public class SessionIdentifierSearchArgument
    {
        public object Argument;

        /// <summary>
        /// A null Argument prints as empty parentheses, giving "SessionIdentifierSearchArgument()".
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name + "(" + this.Argument?.ToString() + ")";
        }
    }
}
