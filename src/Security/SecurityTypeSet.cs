/*
 * Returns a fixed, ordered sequence of Type objects across the security library: interfaces,
 * factories, key stores, certificates, passwords, tickets, remoting and stream helpers. The method
 * is an iterator, so nothing runs until enumeration, each enumeration restarts at the first entry,
 * and the class holds no state. typeof yields only the Type handle; it creates no instances and
 * runs no static constructors. The list mixes interfaces, static classes and concrete classes, so
 * a consumer cannot assume every entry can be instantiated.
 */
using System;
using System.Collections.Generic;
using Common;
using Security.Authorities;
using Security.Certificates;
using Security.Configuration;
using Security.Converters;
using Security.ECAP;
using Security.ECIC;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.Authorities;
using Security.Interfaces.Certificates;
using Security.Interfaces.Factory;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Passwords;
using Security.Methods.Asymmetric;
using Security.Methods.Passwords;
using Security.Methods.Symmetric;
using Security.P4661;
using Security.Persistence;
using Security.Principals;
using Security.Protection;
using Security.Serialization;
using Security.Streams;
using Security.Tickets;
using Security.X509;
using Security.X509.Extensions;
namespace Security
{
    public class SecurityTypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            // Only the InterfaceTypeSet type itself is yielded; nothing here enumerates any types
            // it may list.
            yield return typeof(InterfaceTypeSet);
            yield return typeof(ISecurityPrincipal);
            yield return typeof(ISecurityPrincipalExtensions);
            yield return typeof(ISecurityProtocolFactory);
            yield return typeof(ECAProtocolFactory);
            yield return typeof(ECICertificateFactory);
            // AuthenticationFactory is yielded here and again further down, so a consumer that
            // needs each type once must de-duplicate, for example by collecting into a
            // HashSet<Type>.
            yield return typeof(AuthenticationFactory);
            yield return typeof(AuthenticatedName);
            yield return typeof(ICertificateExtensions);
            yield return typeof(ICertificateCatalog);
            yield return typeof(IAuthenticationContext);
            yield return typeof(IAuthenticationSession);
            yield return typeof(IPasswordAuthenticationContext);
            yield return typeof(ITicket);
            yield return typeof(TicketSerializer);
            yield return typeof(TicketSigner);
            yield return typeof(TicketValidator);
            yield return typeof(OriginalDigestSymmetricKey);
            // These two are selector types that ProtectionFactory.CreateFromSelector matches by
            // type.
            yield return typeof(AesCbcHmacSha256ProtectionMethod);
            yield return typeof(AesGcmProtectionMethod);
            yield return typeof(CertificateFactory);
            yield return typeof(ProtectionFactory);
            // Second occurrence of AuthenticationFactory; removing either one shifts the position
            // of every later entry.
            yield return typeof(AuthenticationFactory);
            yield return typeof(IActivationManager);
            yield return typeof(KeyStoreCollection);
            yield return typeof(FileStorage);
            yield return typeof(DatabaseStorage);
            yield return typeof(KeyStoreConfigurationEnumerator);
            yield return typeof(IKeyStoreSerializationCodeGenerator);
            yield return typeof(IAuthenticationContextExtensions);
            yield return typeof(IAccessControlCollection);
            yield return typeof(ISecurityKeySourceFactory);
            yield return typeof(Rfc2898Service);
            yield return typeof(KeyStoreCertificateCollection);
            yield return typeof(IX509CertificateBuilder);
            yield return typeof(ISecurityPrincipalResolver);
            yield return typeof(ISecurityIdentificationService);
            yield return typeof(ICertificateValidator);
            yield return typeof(AccessControlCollection);
            yield return typeof(PrincipalFactory);
            yield return typeof(PrincipalBuiltInNames);
            // IPasswordStore and IPasswordStore2 are separate entries, so each interface type is
            // exposed on its own.
            yield return typeof(IPasswordStore);
            yield return typeof(IPasswordStore2);
            yield return typeof(IPasswordService);
            yield return typeof(IPasswordContext);
            yield return typeof(ICertificateAuthority);
            yield return typeof(EllipticCurveMethod);
            yield return typeof(SHA256DigestReadStream);
            yield return typeof(SHA256DigestWriteStream);
            yield return typeof(AuthenticatedNameFactory);
            yield return typeof(PrincipalRemotingHost);
            yield return typeof(PrincipalRemotingProxy);
            yield return typeof(SecurityRemotingClient);
            yield return typeof(RemotePrincipal);
            yield return typeof(CertificateAuthority);
            yield return typeof(PksLocalFileKeyStoreConfiguration);
            yield return typeof(PlainTextPasswordDerivedKey);
            yield return typeof(PscmKeyStoreConfiguration);
            yield return typeof(PscmLocalFileKeyStoreConfiguration);
            yield return typeof(PscmVolatileKeyStoreConfiguration);
            yield return typeof(IAuthenticationServer);
            yield return typeof(NullWriteStream);
            yield return typeof(IKeyStoreProviderExtensions);
            yield return typeof(ECICertificateClass);
            yield return typeof(IECICertificateExtensions);
            yield return typeof(SessionAuthenticationMode);
            yield return typeof(Aes2532Protection);
            yield return typeof(Aes3056Protection);
            // SecurityMonitor is a static class, so this entry can be inspected but never
            // instantiated.
            yield return typeof(SecurityMonitor);
            yield return typeof(CertificateManager);
            yield return typeof(PKCS1);
            yield return typeof(PasswordFactory);
            yield return typeof(P4661CertificateExtension);
            yield return typeof(X509Certificate2Extensions4771);
            // Last entry; the order is the same on every enumeration, so consumers that rely on
            // position see the same sequence each time.
            yield return typeof(X509ToUserNameConverter);
        }
    }
}
