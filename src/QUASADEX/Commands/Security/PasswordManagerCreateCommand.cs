/*
 * Parses a password manager creation. ON stores either a KeyStoreCollectionSpecifier or, for
 * LOCAL, MakeString($), so the type of Collection tells the two apart. WITH NO MESSAGE stores
 * MakeLong(1), while DISABLE MESSAGE stores an expression in the same field.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
    {
        AS IdentitySpecifier . Identity = $ .
    |
        ON 
        (
            KeyStoreCollectionSpecifier . Collection = $ .
        |
            LOCAL . Collection = MakeString($) .
        )
    |
        WITH NO MESSAGE . DisableActivationMessageSending = MakeLong(1) .
    |
        DISABLE MESSAGE ExpressionSyntax . DisableActivationMessageSending = $ .
    |
        ACTIVATION CODE LabelSyntax . ActivationCode = $ .
    }
    ")]
    public class PasswordManagerCreateCommand : SecurityCommand, ICommandWithResult
    {
        public object Identity, Collection, DisableActivationMessageSending, ActivationCode;
    }
