/*
 * Service checkers used by requisite registration, whose grammar parses one into Enabler. Each
 * subclass's grammar fills a single field: an executable path, a database specifier, or either a
 * URL string or an end point descriptor.
 */
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Platform.Parameters;
using QUASADEX.Commands.Platform.Conditions;
using QUASADEX.Commands.Platform.OperatingSystems;
using QUASADEX.Interfaces;
using Common;
using Common.Logging;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Parser;

namespace QUASADEX.Commands.Platform.Parameters
{
    [SyntaxSpecification(@"
        NamespacePathSpecifier . ApplicationExecutable = $ .
    ")]
    public class PlatformApplicationChecker : PlatformServiceChecker
    {
        public object ApplicationExecutable; // The client executable path
    }
    [SyntaxSpecification(@"
        DatabaseSpecifier . Specifier = $ .
    ")]
    public class PlatformDatabaseServiceChecker : PlatformServiceChecker
    {
        public object Specifier;
    }

    /// <summary>
    /// Both alternatives share Argument, so consumers tell a string from a descriptor object by
    /// type.
    /// </summary>
    [SyntaxSpecification(@"
        (
            url-string . Argument = MakeString($) .
        |
            NetworkEndPointDescriptor . Argument = $ .
        )
    ")]
    public class PlatformNetworkServiceChecker : PlatformServiceChecker
    {
        public object Argument; // A URL string or network descriptor
    }
}
