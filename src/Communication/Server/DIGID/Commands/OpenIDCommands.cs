/*
 * Data records for the OpenID pairing exchange between a client, a service and identity providers.
 * A validate command carries a pairing ID, action, request details and any preferences to set. The
 * status result reports, for that pairing ID, the status code, the service invitation, the client,
 * the locators, the providers, the activation methods and the acceptor preferences. Invitation
 * extends principal info with cancel and redirect URLs, and the activation and acceptor lists hold
 * subclasses of abstract bases.
 */
namespace Communication.Server.DIGID.Commands
{
    using QUASADEX;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Server;
    using Common;
    using Common.Data;

    using System;
    using System.Collections.Generic;

    public class OpenIdentityInvitation : OpenIdentityPrincipalInfo
    {
        public String CancelURL;
        public String RedirectURL;
    }

    public class OpenIdentityPrincipalKeyInfo
    {
        public BinaryIdentifier KeyID;
        public String Realm;
    }

    public class OpenIdentityPrincipalInfo
    {
        /// <summary>
        /// Created empty, so Items is never null on a fresh instance, unlike the Display object.
        /// </summary>
        public List<object> Items = new List<object>();
        public String RoleHeading;
        public String Identifier;
        public object Display;
    }

    public class OpenIdentityProviderProposal
    {
        public String Name;
        public object DisplayMinimal;
        public object Display;
        public String AuthURI;
    }

    public class OpenIdentityClientLocator
    {
        public String Name;
        public String Kind;
        public String Display;
    }

    public class OpenIdentityIndicationResult
    {
        public String Icon;
        public String Message;
    }

    public class OpenIdentityProviderRedirector
    {
        public String Name;
        public String URL;
    }

    public class OpenIdentityServiceRedirector
    {
        public String URL;
    }

    /// <summary>
    /// The protected constructor allows only derived methods, such as the message-code one, to be
    /// created.
    /// </summary>
    public abstract class OpenIdentityActivationMethod
    {
        protected OpenIdentityActivationMethod() { }
    }

    /// <summary>
    /// This class derives from OpenIdentityActivationMethod, so it can be put in an
    /// Activation list.
    /// </summary>
    public class OpenIdentityMessageCodeActivationMethod : OpenIdentityActivationMethod
    {
        public OpenIdentityMessageCodeActivationMethod() { }
    }

    public class OpenIdentityStatusResult
    {
        public long PairingID;
        /// <summary>
        /// UserIndications starts as an empty list, while Locators, Providers, Activation and
        /// AcceptorPreferences stay null until set.
        /// </summary>
        public List<object> UserIndications = new List<object>();
        public OpenIdentityStatusCode Code;
        public OpenIdentityInvitation Service;
        public List<OpenIdentityClientLocator> Locators;
        public OpenIdentityPrincipalInfo Client;
        public String CancelURL;
        public string RedirectURL;
        public String AuthenticationData;
        public List<OpenIdentityProviderProposal> Providers;
        public List<OpenIdentityActivationMethod> Activation;
        public List<AcceptorPreference> AcceptorPreferences;
        public String HandshakeURL;
        public string Token;
    }

    public class OpenIdentityValidateCommand
    {
        /// <summary>
        /// Matches the PairingID of OpenIdentityStatusResult, which ties a validate request to an
        /// earlier status.
        /// </summary>
        public Int64 PairingID;
        public OpenIdentityValidateAction Action;
        public String QueryString;
        public String Referrer;
        public String ServerIdentification;
        public String ClientIdentification;
        public Object SecurityParameter;
        public OpenIdentityClientLocator Locator;
        public Object AuthenticationData;
        /// <summary>
        /// Preferences sent here use the same AcceptorPreference hierarchy the status result
        /// returns.
        /// </summary>
        public List<AcceptorPreference> SetPreferences;
        public Object Session;
    }
}
