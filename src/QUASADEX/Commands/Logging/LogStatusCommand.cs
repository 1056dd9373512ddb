/*
 * Declares several log commands: a status command whose repeatable SET APPLICATION clause stores
 * an expression or an identifier string, a message carrying log items, an empty supervisor-acquire
 * command, and a transfer command.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;

using Common;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification
    (@"
        {
            SET APPLICATION 
            (
                ExpressionSyntax . Application = $ .
            |
                identifier . Application = MakeString($) .
            )
        }
    ")]
    public class LogStatusCommand : LogCommand
    {
        public object Application;        
        /// <summary>
        /// The grammar does not fill this list; it starts empty.
        /// </summary>
        public List<object> Arguments = new List<object>();
    }

    public class LogSubmitMessage
    {
        [SerializationSyntax(1)]
        public List<LogItem> Items = new List<LogItem>();
    }

    public class LogSupervisorAcquireCommand: LogCommand
    {

    }

    /// <summary>
    /// Identifiers are stored exactly as parsed here, without the Translate call that other log
    /// commands use.
    /// </summary>
    [SyntaxSpecification(@"
        FROM
        (
            identifier-with-suffix . Source = $ .
        |
            FILE NamespacePathSpecifier . Source = $ .
        )
        TO
        (
            identifier-with-suffix . Destination = $ .
        )
    ")]
    public class LogTransferCommand: LogCommand { public object Source; public object Destination; }
}
