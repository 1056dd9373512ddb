/*
 * Describes a call of a file or a tool, with optional output redirection, accepted exit codes and
 * arguments. Because the TO/EXPECT clause repeats, a later TO replaces an earlier Destination,
 * while EXPECT labels accumulate in AcceptExitCodes.
 */
using System.Collections.Generic;
using QUASADEX.Language.Commands;
using QUASADEX.Attributes;

using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification
    (@"
        (
            NamespacePathSpecifier . File = $ .
        |
            TOOL LabelSyntax . File = $ .
        )
        {
            TO 
            (
                CONSOLE . Destination = MakeString('quasadex:console') .
            |
                FILE NamespacePathSpecifier . Destination = $ .
            )
        |
            EXPECT 
            (
                ANY . AcceptAny = MakeLong(1) .
            |
                LabelSyntax . AddAcceptExitCode($) .
            )
        }
        {
            LabelSyntax . AddArgument($) .
        }
    ")]
    public class CallCommand : LanguageCommand, ICommandWithResult
    {
        private void AddArgument(object argument)
        {
            this.Arguments.Add(argument);
        }

        private void AddAcceptExitCode(object argument)
        {
            this.AcceptExitCodes.Add(argument);
        }

        public object File;

        public List<object> Arguments = new List<object>();
        public List<object> AcceptExitCodes = new List<object>();
        /// <summary>
        /// Holds long 1 after EXPECT ANY and null otherwise; it is set separately from the
        /// AcceptExitCodes list.
        /// </summary>
        public object AcceptAny;

        public object Destination;
    }
}
