/*
 * Gathers a Type object for each of a long list of security types into one private static array:
 * key handles, key stores, certificates, principals, protocol interfaces, method classes,
 * serialization, exceptions and validation. The class has no other members. Its code does one
 * thing: it resolves these typeof references when the static field is initialized.
 */
using System;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Certificates;
using Security.Methods;
using Security.Exceptions;
using Security.Serialization;
using Security.Interfaces.Principals;
using Security.Validation;

namespace Security.Configuration.Components
{
    /// <summary>
    /// Holds only the type list and exposes nothing. No instance state exists, and no method reads
    /// the array here.
    /// </summary>
    class SECURITY_KEYHANDLE_ComponentTypeSet
    {
        /// <summary>
        /// Each entry is a typeof expression. It names a type at compile time without creating an
        /// instance or running that type's constructor. The entries mix interfaces, abstract method
        /// bases, concrete method classes, an enum, an attribute and exception classes.
        /// </summary>
        static readonly Type[] _types =
        {
            typeof(IKeyHandle),
            typeof(Security.Key),
            typeof(SecurityMethod),
            typeof(SecuritySerializationIdentifier),
            typeof(ISecurityProtocolSerializer),
            typeof(IKeyStoreService),
            typeof(IKeyStoreLoad),
            typeof(IKeyStoreSecret),
            typeof(IKeyStoreTrust),
            typeof(ICertificate),
            typeof(ICertificateKey),
            typeof(ValidationEventArgs),
            typeof(ISecurityPrincipal),
            typeof(ISecurityProtocolProtection),
            typeof(ISecurityProtocolInitialization),
            typeof(ISecurityStreamProtection),
            typeof(SecurityProtocolException),
            typeof(IActivationManager),
            typeof(ICertificateCollection),
            typeof(ISecurityPrincipalResolver),
            typeof(IEncryptionKeyHandle),
            typeof(KeyInfo),
            typeof(RemotePrincipalException),
            typeof(KeyEncryptionCryptogramInformation),
            typeof(SignatureMethod),
            typeof(PasswordMethod),
            typeof(Methods.Passwords.DIGIDActivationMethod),
            typeof(Methods.Passwords.DIGIDPasswordMethod),
            typeof(Methods.Passwords.PBKDF2PasswordMethod),
            typeof(ISecurityProtocolTerminal),
            typeof(Security.Interfaces.Authentication.IAuthenticationServer),
            typeof(SessionAuthenticationMode),
            typeof(ValidationScope),
            typeof(DotNetX509CertificateMethod),
            typeof(IPrincipalCertificates),
            typeof(ISecurityPrincipalExtensions),
            typeof(IProtectionFactory),
            typeof(Methods.CryptokiMethod),
            typeof(Serialization.BERProtocolSerializationAttribute),
            typeof(Security.Methods.ProtectionMethod),
            typeof(Security.Methods.StorageMethod),
            typeof(Security.Methods.CredentialMethod),
            typeof(Security.Methods.AsymmetricMethod),
            typeof(Security.Methods.CertificateMethod),
            typeof(Security.Methods.EcicP256Sha256CertificateMethod),
        };
    }
}
