/*
 * Holds the parsed form of a command that creates a certificate authority. The class's grammar
 * maps each clause onto a field or onto one of the private Add methods, which append to lists
 * created with the object. Because the clauses sit inside braces, they may appear in any order and
 * more than once. A repeated scalar clause overwrites its field, so the last value wins, while
 * TRUST, SUFFIX, LOG and AT entries accumulate in parse order.
 */
namespace QUASADEX.Commands.Security;

using Common;
using System.Collections.Generic;

[SyntaxSpecification(@"

        Trust = identifier-with-suffix . AddKeyStoreManager(Translate($)) . ;

        EndPoint = NetworkEndPointDescriptor . AddPublicEndPoint($) . ;

        DomainName = dotted-string . AddSuffix($) . ; 

        {
            AS IdentitySpecifier . Certificate = $ .
        |
            SENDER 
            (
                email . ActivationSender = MakeString($) .
            |
                identifier-with-suffix . ActivationSender = Translate($) .
            |
                MailParticipantParameters . ActivationSender = $ .
            )
        |
            ACTIVATION CODE general-string . ActivationCode = $ .
        |
            NO 
            {
                FRESHNESS . DisableFreshnessPublication = 1 .
            |
                MESSAGE . DisableActivationMessageSending = MakeLong(1) .
            }
        |
            DISABLE MESSAGE ExpressionSyntax . DisableActivationMessageSending = $ .
        |
            TRUST Trust { ',' Trust }
        |
            ACCEPT
            (
                HOST . AcceptHostNames = 1 .
            |
                ANONYMOUS . EnableAnonymousSubscribers = 1 .
            )
        |
            SUFFIX 
            (
                DomainName { ',' DomainName }
            |
                ALL . AddSuffix('*') .
            )
        |
            LOG 
            (
                identifier-with-suffix . AddAuthorityLog(Translate($)) .
            |
                DatabaseSpecifier . AddAuthorityLog($) .
            |
                REDIRECT . AddAuthorityLog(MakeString($)) .
            )
        |
            LABEL LabelSyntax . Label = $ .
        |
            AT EndPoint { ',' EndPoint }
        |
            ON CatalogSpecifier . Catalog = $ .
        }
    ")]
    public class CertificateAuthorityCreateCommand : SecurityCommand, ICommandWithResult
    {
        // DisableActivationMessageSending is an object because NO MESSAGE stores MakeLong(1) while
        // DISABLE MESSAGE stores a parsed expression. Certificate comes from the AS clause, and
        // ActivationSender comes from any of the three SENDER forms.
        public object Catalog, Certificate, ActivationSender, DisableActivationMessageSending;
        public bool DisableFreshnessPublication;
        public bool EnableAnonymousSubscribers;
        public string ActivationCode;
        public bool AcceptHostNames;
        public object Label;

        // The lists start empty rather than null, so the Add methods need no null check, and a
        // command with no TRUST, SUFFIX, LOG or AT clause still has empty lists.
        public List<object> KeyStoreManagers = new List<object>{ }, Suffixes = new List<object>{}, AuthorityLogs = new List<object>{};
        public List<object> PublicEndPoints = new List<object>();

    private void AddKeyStoreManager(object argument)
    {
        this.KeyStoreManagers.Add(argument);
    }

    private void AddAuthorityLog(object argument)
    {
        this.AuthorityLogs.Add(argument);
    }

    // Called once for each DomainName and once for SUFFIX ALL, which adds the single entry '*'. A
    // SUFFIX list followed by SUFFIX ALL therefore leaves both the domains and '*' in Suffixes.
    private void AddSuffix(string suffix)
    {
        this.Suffixes.Add(suffix);
    }

    private void AddPublicEndPoint(object argument)
    {
        this.PublicEndPoints.Add(argument);
    }
}
