/*
 * Sealed wrapper that parses one general string and stores it, through MakeString, in Argument.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        general-string . Argument = MakeString($) .
    ")]
    public sealed class ProtectionSpecifier
    {
        public object Argument;
    }
