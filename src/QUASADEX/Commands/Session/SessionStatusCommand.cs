/*
 * Defines the status command: its grammar takes an optional target, given as a translated
 * identifier, an earlier command's target result or a TARGET clause, plus an optional '.ID' suffix
 * that sets Format to 1, and both fields go into numbered serialization slots.
 */
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using QUASADEX.Security;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Server;
using Common;
using QUASADEX.Attributes;
using QUASADEX.Commands.Security;

namespace QUASADEX.Commands.Session
{
    /// <summary>
    /// Priority 100 and minimal access apply to status queries.
    /// </summary>
    [Common.CommandSelectionPriority(100)]
    [PermissionRequirement(typeof(MinimalAccess))]
    [SerializationSyntax(SyntaxIdentifier.SessionStatusCommandTag)]
    [SyntaxSpecification(@"
        [
            (
                identifier-with-suffix . Argument = Translate($) .
            |
                FROM ICommandWithTargetResult . Argument = $ .
            |
                TARGET ExecutionTargetSpecifier . Argument = $ .
            )
        ]
        [
            '.' ID . Format = 1 .
        ]
    ")]
    public class SessionStatusCommand : SessionCommand
    {
        /// <summary>
        /// All three alternatives in the first bracketed group write to this one field, so it holds
        /// a translated identifier, an earlier command's target or an execution target.
        /// </summary>
        [SerializationSyntax(1)]
        public object Argument;

        /// <summary>
        /// 0 is the default format and 1 means ID only.
        /// </summary>
        [SerializationSyntax(2)]
        public int Format;
    }
}
