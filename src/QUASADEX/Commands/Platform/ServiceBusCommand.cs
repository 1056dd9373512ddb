/*
 * Shell service bus command whose grammar sends each parsed label through AddAction into Actions,
 * which starts empty. Unlike the platform commands it implements ICommandWithResult directly,
 * without a PlatformCommand base.
 */
using QUASADEX.Commands.Platform.Parameters;
using QUASADEX.Commands.Platform.Specifiers;
using QUASADEX.Commands.Platform.Services;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Platform
{
    // The pure shell services syntax

    [SyntaxSpecification(@"
        {
            LabelSyntax . AddAction($) .
        }
    ")]
    public class ServiceBusCommand : ICommandWithResult
    {
        private void AddAction(object argument) => Actions.Add(argument);

        #region - - - - - Matched by Syntax - - - - - 

        public List<object> Actions = new List<object>();

        #endregion
    }
}
