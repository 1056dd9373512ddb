/*
 * Key store command whose syntax attribute carries no grammar clauses.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification]
    public class KeyStoreDriverListCommand : KeyStoreCommand, ICommandWithResult
    {
    }
