/*
 * Declares an expected asset or variable, with an optional EAT keyword before it and an optional
 * default after '='.
 */
using QUASADEX.Language.Abstract;
using QUASADEX.Language.Commands;
using QUASADEX.Attributes;

using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification
    (@"
        [
            EAT . Eat = 1 . 
        ]
        identifier-with-suffix . Argument = Translate($) .
        [
            '='
            AssetValueSyntax . Default = $ .
        ]
    ")]
    public class ExpectCommand
        :   LanguageCommand, IExpectCommand, IExpressionFactor, ICommandWithNoCapture
    {
        public IAssetOrVariableIdentifier Argument;
        public object Default;
        /// <summary>
        /// The grammar assigns 1 here when EAT is written; without it the field stays false.
        /// </summary>
        public bool Eat;
    }
}
