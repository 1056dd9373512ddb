/*
 * Collects commands into an ordered list serialized as field 1. Its syntax specification parses
 * one command, then a further command after each ';', and adds each one through WithCommand.
 */
namespace QUASADEX.Commands {
    using System.Collections.Generic;
    using QUASADEX.Attributes;
    using Common;

    [SyntaxSpecification(
        "\r\n        ~ ICommandBase . WithCommand($) . \r\n        {\r\n            ';'\r\n            [\r\n                ICommandBase . WithCommand($) .\r\n            ]\r\n        }\r\n    "
    )]
    [SerializationSyntax(SyntaxIdentifier.CommnadSequence)]
    [PermissionRequirement(typeof(Security.MinimalAccess))]
    [SyntaxParsingOptions(true)]
    public class CommandSequence {
        [SerializationSyntax(1)]
        public List<object> Commands = new List<object>();

        public CommandSequence() { }
        public CommandSequence(IEnumerable<object> commands) {
            Commands.AddRange(commands);
        }

        public CommandSequence WithCommand(
            object command
        ) {
            // Commands is a public field and may have been set to null, so it is recreated before
            // adding; returning this lets the parser and callers chain calls.
            Commands = Commands ?? new List<object>();
            Commands.Add(command);
            return this;
        }

    }

}
