/*
 * Parses a key store connection: a required location comes first, followed by optional AS,
 * COLLECTION and LABEL clauses in any order.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        (
            identifier-with-suffix . Location = Translate($) .
        |
            FROM ICommandWithDatabaseResult . Location = $ .
        |
            url-string . Location = MakeString($) .
        |
            LOCAL . SetLocal() .
        )

        {
            AS IdentitySpecifier . Actor = $ .
        |
            COLLECTION general-string . ContainerIdentifier = $ .
        |
            LABEL LabelSyntax . Label = $ .
        }
    ")]
    public class KeyStoreConnectCommand : KeyStoreCommand, ICommandWithResult
    {
        /// <summary>
        /// Location may hold a translated identifier, a nested command with a database result, a
        /// URL string, or a UserKeyStoreSpecifier set by LOCAL through SetLocal. Consumers must
        /// therefore tell these types apart.
        /// </summary>
        public object Location, Actor;
        public string ContainerIdentifier;
        public object Label;

        private void SetLocal()
        {
            this.Location = new UserKeyStoreSpecifier();
        }
    }
