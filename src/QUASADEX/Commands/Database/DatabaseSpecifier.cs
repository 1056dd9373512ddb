/*
 * Resolves the database a command targets into Argument. It takes one of five forms: a translated
 * identifier, a long, an expression, FROM a nested ICommandWithDatabaseResult (parentheses
 * optional), or a configuration parameter. The configuration form goes through
 * SetConfigurationParameterReference, which stores a ConnectionStringParameterIdentifier carrying
 * only the name.
 */
using Common;
using QUASADEX;
using QUASADEX.Attributes;

using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Platform.Specifiers;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        Argument = ICommandWithDatabaseResult . Argument = $ . ;

        (
            identifier-with-suffix . Argument = Translate($) .
        |
            number . Argument = MakeLong($) .
        |
            ExpressionSyntax . Argument = $ .
        |
            FROM 
            (
                Argument
            |
                '(' Argument ')'
            )
        |
            CONFIGURATION general-string . SetConfigurationParameterReference($) .
        )
    ")]
    public class DatabaseSpecifier 
    {
        public object Argument;

        private void SetConfigurationParameterReference(string pname)
        {
            this.Argument = new ConnectionStringParameterIdentifier() { Name = pname };
        }
    }
}
