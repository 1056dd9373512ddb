/*
 * Declares conversions for security objects: key stores and containers, security and principal
 * handles, groups, identity references, trust collections, access control, certificates,
 * authorities and their logs, key identifiers and credential validators. Most members take an
 * IExecutionContext and an object argument. A few work on typed inputs instead, such as
 * KeyStoreLocator, AccessControlSpecifier, EncapsulatedContentSpecifier and SignatureInformation.
 */
using System;
using System.Collections.Generic;

using Security;
using Security.Authentication;

using QUASADEX.Commands;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Security;

using DORLERIA;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface ISecurityConverter
    {
        IKeyStoreHandle ConvertToKeyStoreHandle(IExecutionContext ec, object argument);

        string ConvertToURI(KeyStoreLocator locator);

        /// <summary>
        /// actor and container both default to null, so only the context and argument are required.
        /// </summary>
        IKeyStoreContainerHandle ConvertToKeyStoreContainerHandle(IExecutionContext ec, object argument, ISecurityPrincipal actor = null, string container = null); 

        ISecurityHandle ConvertToSecurityHandle(IExecutionContext ec, object argument);

        IPrincipalHandle GetDefaultPrincipal(IExecutionContext ec);   // Returns the principal identity of this request.

        /// <summary>
        /// optional defaults to false and ks to null, so a two-argument call supplies neither.
        /// </summary>
        IPrincipalHandle ConvertToPrincipalHandle(IExecutionContext ec, object argument, bool optional = false, IKeyStoreHandle ks = null);

        IGroupHandle ConvertToGroup(IExecutionContext ec, object argument);

        IEnumerable<IPrincipalHandle> ExpandPrincipalCollection(IExecutionContext ec, object argument);

        /// <summary>
        /// Returns object, so callers must type-test the result.
        /// </summary>
        object ConvertToQualifierOrPrincipal(IExecutionContext ec, object argument);

        IIdentityReference ConvertToIdentityReference(IExecutionContext ec, object argument);
        
        IIdentityReference ConvertToCallerIdentity(IExecutionContext ec, object argument);

        ITrustCollection ConvertToTrustCollection(IExecutionContext ec, object argument);

        AccessControlSpecifier ConvertToResidentACL(IExecutionContext ec, AccessControlSpecifier acl);

        IObjectWithAccessControl ConvertToObjectWithAccessControl(IExecutionContext ec, object argument);

        IObjectWithDomainPermissions ConvertToObjectWithDomainPermissions(IExecutionContext ec, object argument, bool optional = false);

        IEnumerable<ISecurityPrincipal> PermissionsToPrincipalList(IExecutionContext ec, AccessMethod method, AccessControlSpecifier acl);

        ICertificateRequestHandle ConvertToCertificateRequest(IExecutionContext ec, object request);

        IObjectWithCertificates ConvertToObjectWithCertificates(IExecutionContext ec, object argument);

        IAuthorityHandle ConvertToAuthorityHandle(IExecutionContext ec, object argument);

        IAuthorityLogHandle ConvertToAuthorityLog(IExecutionContext ec, object argument);

        IEnumerable<KeyIdentifier> ConvertToKeyIdentifierCollection(IExecutionContext ec, object argument);

        System.IO.Stream UnEncapsulateContent(IExecutionContext ec, EncapsulatedContentSpecifier spec);

        /// <summary>
        /// Takes an IExecutionTarget rather than an IExecutionContext. The return type is written
        /// with global:: so that Security resolves from the root namespace.
        /// </summary>
        global::Security.Interfaces.Authentication.IAuthenticationCredentialValidator ConvertToCredentialValidator(IExecutionTarget et, object argument);

        bool MatchSigner(SignatureInformation argument, IPrincipalHandle principal);

        string ConvertToQualifiedName(IExecutionContext ec, object argument);
    }
}
