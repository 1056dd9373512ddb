/*
 * Declares two network-manager commands; for the end-point control command the grammar calls a
 * private adder on each match, so parsed arguments reach the public lists only through those
 * methods.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Network.Parameters;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Network
{
    public class NetworkManagerAcquireCommand : NetworkCommand
    {
    }

    /// <summary>
    /// ENABLE and DISABLE accumulate labels. BLACKLIST currently accepts only the FILE form, whose
    /// paths go to Sources.
    /// </summary>
    [SyntaxSpecification(@"
        {
            ENABLE LabelSyntax . AddEnable($) .
        |
            DISABLE LabelSyntax . AddDisable($) .
        |
            BLACKLIST 
            (
                FILE NamespacePathSpecifier . AddSource($) .
            )
        }
    ")]
    public class NetworkManagerEndPointControlCommand : NetworkCommand, ICommandWithResult
    {
        /// <summary>
        /// Repeated ENABLE clauses each append, keeping source order and duplicates.
        /// </summary>
        private void AddEnable(object argument) => Enable.Add(argument);

        private void AddDisable(object argument) => Disable.Add(argument);

        private void AddSource(object argument) => Sources.Add(argument);

        #region - - - Matched by Syntax - - -

        /// <summary>
        /// Initialised inline, so clauses that never appear leave an empty list, never null.
        /// </summary>
        public List<object> Disable = new List<object>();
        public List<object> Enable = new List<object>();
        public List<object> Sources = new List<object>();
        #endregion
    }
}
