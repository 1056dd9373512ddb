/*
 * Defines the message shapes for sign-in through external identity providers. An inquiry command
 * asks which methods a domain offers, and the inquiry result lists method descriptors whose
 * endpoints and request parameters are plain strings. A token-status record reports the outcome,
 * and a validation command carries key-value parameters. The method specifiers form a small
 * hierarchy: five derive through the open-authentication base, and one derives from the general
 * AuthenticationMethodSpecifier directly.
 */
using System.Collections.Generic;
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Server;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Security.OpenIdentity
{
	public class OAuthMethodInquiryCommand
	{
		public object Domain;

		public string Group;

		public string OriginalURI;

		public string RedirectURI;

		public string UserState;

		public bool ForPairing;
	}

	public class OAuthSessionTerminateCommand
	{
	}

	public class OAuthTokenStatus
	{
		public bool Success;

		public string UPN;

		public string Message;

		public string Group;

		public object Authentication;

        public string UserState;

        public string Token;
    }

	public class OAuthTokenValidateCommand
	{
		/// <summary>
		/// Starts as an empty list so parameters can be appended without a null check.
		/// </summary>
		public List<KeyValuePairSyntax> Parameters = new List<KeyValuePairSyntax>();
	}

	[SyntaxSpecification]
	public class OpenAuthenticationCodeHandlerFactory : HttpHandlerFactory
	{
	}

	public abstract class OpenAuthenticationMethodSpecifier : AuthenticationMethodSpecifier
	{
	}

	[SyntaxSpecification]
	public class CubeAuthenticationMethodSpecifier : OpenAuthenticationMethodSpecifier
	{
	}

	[SyntaxSpecification]
	public class GoogleAuthenticationMethodSpecifier : OpenAuthenticationMethodSpecifier
	{
	}

	[SyntaxSpecification]
	public class MicrosoftAuthenticationMethodSpecifier : OpenAuthenticationMethodSpecifier
	{
	}

	[SyntaxSpecification]
	public class FacebookAuthenticationMethodSpecifier : OpenAuthenticationMethodSpecifier
	{
	}

	[SyntaxSpecification]
	public class TwitterAuthenticationMethodSpecifier : OpenAuthenticationMethodSpecifier
	{
	}

	[SyntaxSpecification]
	public class KerberosAuthenticationMethodSpecifier : AuthenticationMethodSpecifier
	{
	}
}

namespace QUASADEX.Commands.Security.OpenIdentity.Results
{
	public class OAuthMethodDescriptor
	{
		public string ProviderID;
		public string ClientID;
		public string AuthURI;
		public string IconURI;
		public string RedirectURISuffix;
		public string ResponseType;
		public string ResponseMode;
		public string Scope;
		public string State;
		public string ActiveURI;
	}

	public class OAuthMethodInquiryResult
	{
		public OAuthMethodDescriptor[] Methods;
	}
}

namespace QUASADEX.Commands.Security.Results
{
	[HtmlConverter("KeyStoreToHtmlConverter")]
    public class KeyStoreKeyInfoCollection : RecordSource<KeyStoreKeyInfo>
    {
		public long ID;
        public KeyStoreLocator Locator;
        /// <summary>
        /// Infos has no initializer, so GetRecords yields null until it is set. The certificate
        /// collection below differs: its array starts empty.
        /// </summary>
        public KeyStoreKeyInfo[] Infos;
        public string URI;
        public object Implementation;
        public bool SummaryOnly;

        public override IEnumerable<object> GetRecords() => Infos;
    }

    [HtmlConverter("KeyStoreToHtmlConverter")]
    public class KeyStoreCertificateInfoCollection : RecordSource<KeyStoreCertificateInfo>
    {
        public KeyStoreLocator Locator;

        /// <summary>
        /// Starts as an empty array, so GetRecords returns an empty sequence rather than null when
        /// no certificates were added.
        /// </summary>
        public KeyStoreCertificateInfo[] Certificates = new KeyStoreCertificateInfo[] { };

        public override IEnumerable<object> GetRecords() => Certificates;
    }

    /// <summary>
    /// This result and both key-store collections above name the same HTML converter string.
    /// </summary>
    [HtmlConverter("KeyStoreToHtmlConverter")]
    public class SecuritySessionStatusResult
    {
        public ObjectState GeneralState;
        public object DefaultImplementation;
        public object DefaultIdentity;
    }

    public class KeyStoreKeyInfo
    {
        /// <summary>
        /// KeyID is the only member here with a cell class, which marks the binary identifier
        /// column in HTML output.
        /// </summary>
        [HtmlCellClass("BinaryIdentifier")]
        public BinaryIdentifier KeyID;
        public bool HasPrivate;
        public bool IsTrusted;
        public bool IsShared;
        public bool AllowExport;
        public bool IsPersisted;

        public string Labels;
    }

    public class KeyStoreCertificateInfo
    {
        public string CertificateType;
        public string KeyID;

        public string PrimaryName;
        public string Chain;
    }
}
