/*
 * Host map command with three grammar branches: ADD items go into Map through AddMap, REMOVE
 * labels go into UnMap through AddUnMap, and LIST sets ListAll through MakeLong(1). Both lists
 * start empty, so an unused branch leaves an empty list rather than null.
 */
using QUASADEX.Commands.Network.Parameters;
using Common;
using System.Collections.Generic;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        ToMap = NetworkHostMapParameters . AddMap($) . ;

        ToUnMap = LabelSyntax . AddUnMap($) . ;

        {
            ADD ToMap { ',' ToMap }
        |
            REMOVE ToUnMap { ',' ToUnMap }
        |
            LIST . ListAll = MakeLong(1) .
        }
    ")]
    public class NetworkHostMapCommand : NetworkCommand
    {
		private void AddMap(NetworkHostMapParameters p) => Map.Add(p);

        #region - - - Matched by Syntax - - -

        public List<NetworkHostMapParameters> Map = new List<NetworkHostMapParameters>();

        private void AddUnMap(object argument) => UnMap.Add(argument);

        public List<object> UnMap = new List<object>();

        public object ListAll;
        #endregion
    }
}
