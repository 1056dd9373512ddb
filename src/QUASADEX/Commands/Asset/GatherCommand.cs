/*
 * Parses a gather command: an optional FORMAT label, then one or more comma-separated named
 * requests, each appended through WithNamedCommand.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Asset.Parameters;
using Common;
using System.Collections.Generic;
namespace QUASADEX.Commands.Asset
{
    [SyntaxSpecification(@"
        Element = GatherRequest . WithNamedCommand($) . ;

        [
            FORMAT LabelSyntax . Format = $ .
        ]
        Element { ',' Element }
    ")]
    public class GatherCommand : ICommandBase, ICommandWithResult
    {
        public object Format;
        public List<GatherRequest> NamedCommands;
        public GatherCommand WithNamedCommand(GatherRequest argument)
        {
            // NamedCommands starts null, so the first append creates the list; later appends keep
            // parse order.
            NamedCommands = NamedCommands ?? new List<GatherRequest>();
            NamedCommands.Add( argument );
            return this;
        }
    }
}
