/*
 * Resolve command: expressions become Arguments, a RESOLVER label sets Resolver, and ADDRESS,
 * MAIL, TXT or SUMMARY add to Requested via MakeString. Both lists start empty, so a command that
 * requests nothing has an empty Requested list, not null.
 */
using QUASADEX.Commands.Network.Parameters;
using Common;
using System.Collections.Generic;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        {
            ExpressionSyntax . AddArgument($) .
        |
            RESOLVER LabelSyntax . Resolver = $ .
        |
            ADDRESS . AddRequested(MakeString($)) .
        |
            MAIL . AddRequested(MakeString($)) .
        |
            TXT . AddRequested(MakeString($)) .
        |
            SUMMARY . AddRequested(MakeString($)) .
        }
    ")]
    public class NetworkResolveCommand : NetworkCommand, ICommandWithResult
    {
        private void AddArgument(object argument) => Arguments.Add(argument);

        /// <summary>
        /// Called once per record-type keyword; duplicates are kept because List.Add does not
        /// filter.
        /// </summary>
        private void AddRequested(object argument) => Requested.Add(argument);

        #region - - - Matched by Syntax - - -

        public List<object> Arguments = new List<object>();

        public List<object> Requested = new List<object>();

        public object Resolver;

        #endregion
    }
}
