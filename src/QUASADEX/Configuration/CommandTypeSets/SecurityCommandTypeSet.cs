/*
 * Builds the security type set by joining two smaller sets with a long list of its own.
 * GetTypeSets supplies MinimalCommandTypeSet and SessionInitiationCommandTypeSet.
 * GetAdditionalTypes yields the security commands, specifiers, results and authentication method
 * types. GetTypes flattens the nested sets and unions them with the additional list. All of this
 * is deferred, so nothing is created or listed until a caller enumerates GetTypes, and each
 * enumeration creates fresh nested set instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Routing;
using QUASADEX.Commands.Routing.Results;
using QUASADEX.Commands.Server.Parameters;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Server.Proxy;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.OpenIdentity;
using QUASADEX.StereoTypes.Security;
using QUASADEX.Commands.Security.Protection;
using QUASADEX.StereoTypes.Mail;
using Common.Exceptions;

namespace QUASADEX.Configuration.CommandTypeSets
{
	public class SecurityCommandTypeSet: ICompositeTypeSet {
		/// <summary>
		/// A new instance of each nested set is created every time this sequence is enumerated.
		/// SessionInitiationCommandTypeSet is fully qualified because
		/// QUASADEX.Configuration.InterfaceTypeSets is not imported here.
		/// </summary>
		public IEnumerable<ITypeSet> GetTypeSets()
		{
			yield return new MinimalCommandTypeSet();
			yield return new QUASADEX.Configuration.InterfaceTypeSets.SessionInitiationCommandTypeSet();
		}
	
		/// <summary>
		/// SelectMany concatenates the nested sets' types in order, and Union then appends the
		/// additional types while dropping any type already seen, keeping its first position. For
		/// example, if MinimalCommandTypeSet also listed StereoType, StereoType would appear once,
		/// at its place among the minimal set's types, and the entry under Frequently Used would be
		/// skipped. Union also removes repeats inside the nested sets themselves.
		/// </summary>
		public IEnumerable<Type> GetTypes() { return GetTypeSets().SelectMany(e => e.GetTypes()).Union(GetAdditionalTypes()); }
	
		/// <summary>
		/// Order here only decides where new types land after the nested sets' types. A type listed
		/// twice, here or in a nested set, still appears once in GetTypes.
		/// </summary>
		public IEnumerable<Type> GetAdditionalTypes() { 
			
			// Commands
			yield return typeof(SecurityCommand);	
			yield return typeof(AnchorCommand);	
			
			// Frequently Used
			yield return typeof(StereoType);
			yield return typeof(IFreshnessStereoType);	
			yield return typeof(Intent);	
			yield return typeof(QUASADEX.Commands.ContentSpecifier);	

			// Identification		
			yield return typeof(DomainSpecifier);	
			yield return typeof(AnyDomainSpecifier);	
			yield return typeof(AuthenticationMethodSpecifier);	
			yield return typeof(InternetDomainSpecifier);	
			yield return typeof(IIdentityReference);	

			// Protection Common
			yield return typeof(BinaryContentSpecifier);
			yield return typeof(EncryptionCryptogram);
			yield return typeof(ContentType);
			yield return typeof(CertificateStatus);	

			yield return typeof(DomainAccessPermission);	

			// Encryption
			yield return typeof(KeyStoreSpecifier);
			yield return typeof(EncryptionResult);
			yield return typeof(EncryptionCreateCommand);
			yield return typeof(EncryptionDecryptCommand);
			yield return typeof(EncryptionOpenCommand);
			
			// Signing
			yield return typeof(SignatureSignCommand);
			
			// Status
			yield return typeof(SecurityStatusCommand);		

			// Credential Generation
			yield return typeof(CredentialSpecifier);
			yield return typeof(CredentialCreateStaticCommand);
			yield return typeof(CredentialOpenCommand);
			yield return typeof(CredentialOpenResult);
			yield return typeof(CredentialStatusCommand);
			yield return typeof(PasswordSpecifier);
			
			// Certificate Retrieval	
			yield return typeof(CertificateStatusCommand);	
			yield return typeof(CertificateStatusResult);	
			yield return typeof(CertificateRequestResult);	
			yield return typeof(CertificateRequestCommand);	
			yield return typeof(CertificateActivateCommand);	
			yield return typeof(CertificateInstallCommand);	

			// Trust Elements
			yield return typeof(KeyTrustElement);	
			yield return typeof(NameTrustElement);	

			// Capabilities
			yield return typeof(GrantCommand);		

			// Grants Authenticating Peers
			yield return typeof(ProtectionSpecifier);

			// Authority
			yield return typeof(CertificateAuthorityStereoType);
			yield return typeof(AuthorityCommand);
			yield return typeof(AuthorityPublishCommand);
			yield return typeof(AuthorityBindCommand);
			yield return typeof(AuthorityFreshnessSignCommand);
			yield return typeof(AuthorityFreshnessRevokeCommand);
			yield return typeof(AuthorityCertificateRequestCommand);
			yield return typeof(AuthorityCertificateRequestResult);
			
			yield return typeof(AuthorityStatusCommand);
			yield return typeof(AuthorityCertificateInformation);		
			
			// Key Management
			yield return typeof(KeyIdentifier);	
			yield return typeof(TrustListLoadCommand);
			yield return typeof(TrustImportCommand);
			yield return typeof(KeyStoreCollectionSpecifier);	

			// Password Authentication
			yield return typeof(PasswordManagerCreateCommand);	
			yield return typeof(PasswordManagerImportCommand);	

			// Remote Authentication
			yield return typeof(RemotePrincipalManagerCreateCommand);	
			yield return typeof(RemotePrincipalOpenCommand);	
			yield return typeof(RemotePrincipalStatus);	
			yield return typeof(RemotePrincipalRequestCommand);	
			yield return typeof(RemotePrincipalResponseResult);	
			yield return typeof(RemotePrincipalHandlerFactory);	
			
			yield return typeof(AuthenticationManagerCredentialCommand);	
			yield return typeof(ECICertificateContentType);	
			
			yield return typeof(AnonymousAuthenticationMethodSpecifier);
			yield return typeof(BasicAuthenticationMethodSpecifier);

			// Open Identity
			yield return typeof(OpenAuthenticationMethodSpecifier);
			// The provider-specific method specifiers go into the same flat list as every other
			// entry, so the grouping comments in this method do not carry into the output of
			// GetTypes, which is one ungrouped sequence.
			yield return typeof(KerberosAuthenticationMethodSpecifier);
			yield return typeof(CubeAuthenticationMethodSpecifier);
			yield return typeof(GoogleAuthenticationMethodSpecifier);
			yield return typeof(MicrosoftAuthenticationMethodSpecifier);
			yield return typeof(FacebookAuthenticationMethodSpecifier);
			yield return typeof(TwitterAuthenticationMethodSpecifier);

			yield return typeof(AuthenticationManagerAcquireCommand);	
			yield return typeof(AuthenticationMethodDescriptor);			
			yield return typeof(AuthenticationMethodCollection);			
			yield return typeof(AuthenticationMethodInquiryCommand);			
			yield return typeof(AuthenticationMethodRegisterCommand);	

			yield return typeof(AccessControlDefineCommand);

			//Anchoring & Security Indexe
			yield return typeof(AnchorCreateCommand);
			yield return typeof(AnchorEvaluateCommand);
			yield return typeof(AnchorSecurityCommand);

			//Protection
			yield return typeof(ProtectedStringValue);	
			yield return typeof(ProtectedFileValue);	

			yield return typeof(ServicePermissionConfigureCommand);
			// yield break is reached only after the last entry and just ends the iterator, so
			// nothing after it would ever be yielded.
			yield break;
		}
	}
}
