/*
 * Status command: each parsed label goes through AddArgument into Arguments, which starts empty,
 * so a bare command yields no arguments.
 */
using QUASADEX.Commands.Network.Parameters;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        {
            LabelSyntax . AddArgument($) .
        }
    ")]
    public class NetworkStatusCommand : NetworkCommand, ICommandWithResult
    {
        private void AddArgument(object argument) => Arguments.Add(argument);
        #region - - - Matched by Syntax - - -

        public List<object> Arguments = new List<object>();
		#endregion
	}
}
