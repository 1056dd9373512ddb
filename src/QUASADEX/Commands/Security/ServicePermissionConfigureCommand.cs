/*
 * Parses repeated DATABASE clauses into Database, with the last one winning. The class implements
 * ICommandWithResult without deriving from SecurityCommand.
 */
namespace QUASADEX.Commands.Security;

using Common;
using QUASADEX.Interfaces;

[SyntaxSpecification(@"
        {
            DATABASE DatabaseSpecifier . Database = $ .
        }
    ")]
    public class ServicePermissionConfigureCommand : ICommandWithResult
    {
        public object Database;
    }
