/*
 * Setup command: DIAL sets Kind and Identifier, USER and PASSWORD set credentials, and FROM FILE,
 * FROM RESOURCE and DNS all append to one Arguments list.
 */
using QUASADEX.Commands.Network.Parameters;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        {
            DIAL . Kind = MakeString($) .
            LabelSyntax . Identifier = $ .
        |
            USER LabelSyntax . UserName = $ .
        |
            PASSWORD LabelSyntax . Password = $ .
        |
            FROM 
            (
                FILE NamespacePathSpecifier . AddArgument($) .
            |
                RESOURCE general-string . AddArgument(MakeString($)) .
            )
        |
            DNS LabelSyntax . AddDnsArgument($) .
        }
    ")]
    public class NetworkSetupCommand : NetworkCommand
    {
        private void AddArgument(object argument) => Arguments.Add(argument);
        /// <summary>
        /// DNS labels are wrapped in a NetworkResolverSpecifier before they join Arguments, so
        /// consumers tell them apart from path or string entries by type.
        /// </summary>
        private void AddDnsArgument(object argument) => AddArgument(new NetworkResolverSpecifier { Argument = argument });

        #region - - - Matched by Syntax - - -

        /// <summary>
        /// Starts empty, so a command with no FROM or DNS clause has zero arguments.
        /// </summary>
        public List<object> Arguments = new List<object>();
        public object Kind; // Must be RAS only for now
        public object Identifier;

        public object UserName;
        public object Password;
        #endregion
    }
}
