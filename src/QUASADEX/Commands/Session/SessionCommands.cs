/*
 * Defines the base types for session commands and conditions, and the commands that connect,
 * create, delay, disconnect and exit sessions. Most bodies are empty or only declare fields.
 * Parsed clauses reach those fields through the grammar actions in each SyntaxSpecification, and
 * types marked SerializationSyntax number their fields for serialization. Every condition here
 * derives from SessionCondition, which is both a condition syntax and an expression factor.
 */
using QUASADEX.RuntimeTypes;
using Common;
using System.Security.Principal;
using QUASADEX.Interfaces;
using QUASADEX.Attributes;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.StereoTypes;

namespace QUASADEX.Commands.Session
{
    /// <summary>
    /// Shared abstract base, so each session command here is an ICommandBase.
    /// </summary>
    public abstract class SessionCommand : ICommandBase
    {
    } 

    [SyntaxSpecification]
    public class SessionCommandSetRequestCommand
    {
    }

    /// <summary>
    /// Base for the argument-free conditions below, usable wherever a condition or an expression
    /// factor is expected.
    /// </summary>
    public abstract class SessionCondition : IConditionSyntax, IExpressionFactor
    {
    }

    [SyntaxSpecification]
    public class SessionIsAuthenticatedCondition : SessionCondition
    {
    }

    [SyntaxSpecification]
    public class SessionIsTrustedNameCondition : SessionCondition
    {
    }

    [SyntaxSpecification]
    public class SessionIsAnnouncedCondition : SessionCondition
    {
    }

    [SyntaxSpecification]
    public class SessionHasRootNamespaceCondition : SessionCondition
    {
    }

    [SyntaxSpecification]
    public class SessionHasWorkspaceCondition : SessionCondition
    {
    } 

    /// <summary>
    /// Location can come from FROM, from TO or from a bare expression. TO accepts either an
    /// endpoint or a translated identifier.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.SessionConnectCommandTag)]
    [SyntaxSpecification(@"
        { 
            FROM ICommandWithTargetResult . Location = $ . 
        |
            TO 
            (
                NetworkEndPointDescriptor . Location = $ .
            |
                identifier-with-suffix . Location = Translate($) .
            )
        |
            ExpressionSyntax . Location = $ .
        |
            AS IdentitySpecifier . Credential = $ .
        |
            INTERFACE InterfaceSpecifier . ApplicationInterface = $ .
        }
    ")]
    public class SessionConnectCommand : SessionCommand, ICommandWithTargetResult
    {
        /// <summary>
        /// All three location alternatives write this one field, so the last clause parsed decides
        /// the location.
        /// </summary>
        [SerializationSyntax(1)]
        public object Location;

        [SerializationSyntax(2)]
        public object Credential;

        [SerializationSyntax(3)]
        public object ApplicationInterface;
    }

    public class SessionCookieContainerGetCommand : SessionCommand
    {
        public object Site;
    }

    [SyntaxSpecification(@"
        {
            identifier-with-suffix . Initializer = Translate($) .
        |
            AS IdentitySpecifier . ClientIdentity = $ .
        |
            FOR NETWORK . SetNetworkSessionType() .
        |
            ON NamespacePathSpecifier . WorkingDirectory = $ .
        |
            '{' CommandSequence . Initializer = $ . '}'
        }
    ")]
    public class SessionCreateCommand : SessionCommand, ICommandWithTargetResult
    {
        /// <summary>
        /// Set either from a translated identifier or from a braced command sequence. Whichever is
        /// parsed last remains.
        /// </summary>
        public object Initializer;

        public object ClientIdentity;

        public string KeyLabel;

        public object SessionType;

        public object NetworkSession;

        public object Trust;

        public object Platform;

        public object WorkingDirectory;

        /// <summary>
        /// Called by the FOR NETWORK clause. It replaces any earlier SessionType with a new
        /// NetworkSessionStereoType.
        /// </summary>
        private void SetNetworkSessionType()
        {
            SessionType = new NetworkSessionStereoType();
        }
    }

    [SyntaxSpecification(@"
        { 
            ExpressionSyntax . Timeout = $ . 
        |
            WITH PROGRESS . WithProgress = 1 .
        }
    ")]
    public class SessionDelayCommand : SessionCommand
    {
        /// <summary>
        /// Set only when WITH PROGRESS appears, and false otherwise.
        /// </summary>
        public bool WithProgress;

        /// <summary>
        /// Defaults to the boxed double 1.0 when no expression is given. A parsed expression
        /// replaces it with whatever object that expression yields.
        /// </summary>
        public object Timeout = 1.0;
    }

    public class SessionDisconnectCommand : SessionCommand
    {
        public object Argument;
    }

    /// <summary>
    /// Takes no arguments and requires only MinimalAccess.
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.SessionExitCommandTag)]
    [SyntaxSpecification]
    [PermissionRequirement(typeof(QUASADEX.Commands.Security.MinimalAccess))]
    public class SessionExitCommand : SessionCommand
    {
    }
}
