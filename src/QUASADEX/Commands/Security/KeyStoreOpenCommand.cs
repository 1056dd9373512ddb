/*
 * Parses a key store open request, where LOCAL or an email sets Name and ON sets Location. Code
 * can also build the command directly from a name.
 */
namespace QUASADEX.Commands.Security;

using Common;
using Interfaces;

[SyntaxSpecification(@"
        {
            LOCAL LabelSyntax . Name = $ . 
        | 
            email . Name = MakeString($) .
        |
            ON 
            {
                identifier-with-suffix . Location = Translate($) .
            |
                NamespacePathSpecifier . Location = $ .
            }
        }
    ")]
    public class KeyStoreOpenCommand : KeyStoreCommand, ICommandWithResult, ICommandWithKeyStoreResult
    {
        public object Qualifier, Location, Name;

        public KeyStoreOpenCommand()
        {    
        }
        
        /// <summary>
        /// A null qualifier is replaced with a UserKeyStoreSpecifier, so this constructor never
        /// leaves Qualifier null. The parameterless constructor and the grammar both leave it
        /// unset.
        /// </summary>
        public KeyStoreOpenCommand(string name, KeyStoreSpecifier qualifier = null)
        {
            this.Name = name;
            this.Qualifier = qualifier ?? new UserKeyStoreSpecifier();
        }
    }
