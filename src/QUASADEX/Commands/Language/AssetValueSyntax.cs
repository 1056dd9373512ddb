/*
 * Parses one asset value into Value, in the form of whichever alternative matched. That form is a
 * wrapped quoted or numeric literal, a raw internet or separated string, a translated identifier,
 * a handle number, a result-producing command, or a braced command block. The grammar calls the
 * private setters; NULL matches but assigns nothing, so Value stays null.
 */
using QUASADEX.Attributes; using QUASADEX.Interfaces; using QUASADEX.Language.Syntax;

using Common;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        ( 
            quoted-string           . SetStringValue($) .
        |
            internet-string         . Value = $ .
        |
            separated-string        . Value = $ .
        | 
            number                  . SetNumericValue($) .
        |
            identifier-with-suffix  . Value = Translate($) .
        |
            HANDLE number           . Value = MakeLong($) .
        |
            NULL
        |
            ICommandWithResult      . SetResultOf($).
        |
            [
                '(' 
                    ParameterListSyntax . ParameterList = $ . 
                ')'
            ]
            '{' 
                CommandSequence     . SetCommands($) .
            '}'
        )
    ")]
    public class AssetValueSyntax
    {
        private void
        SetNumericValue(string value)
        {
            // Keeps the number's source text inside a literal node instead of converting it here.
            this.Value = new NumericLiteralSyntax(value);
        }

        private void
        SetStringValue(string value)
        {
            this.Value = new QuotedLiteralSyntax(value);
        }

        private void SetResultOf(ICommandWithResult resultof)
        {
            this.Value = resultof;
        }

        private void SetCommands(CommandSequence seq)
        {
            this.Value = seq;
        }

        [SerializationSyntax(2)]
        public object Value;

        /// <summary>
        /// Set only by the block alternative, and only when the parenthesized list is written;
        /// otherwise it stays null.
        /// </summary>
        [SerializationSyntax(3)]
        public ParameterListSyntax ParameterList;
    }
}
