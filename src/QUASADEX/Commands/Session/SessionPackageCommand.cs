/*
 * Declares a session command that returns a result. Its grammar attribute has no text and the
 * command carries no fields.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using Common;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.Commands.Server;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification]
    public class SessionPackageCommand : SessionCommand, ICommandWithResult
    {
    }
}
