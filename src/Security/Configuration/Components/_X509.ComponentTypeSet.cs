/*
 * Lists, in a private static array, the Type objects of certificate, distinguished-name,
 * object-identifier, extension, validation-argument, manager and builder classes from the security
 * namespaces.
 */
using Common;
using Security;
using System;


namespace Security.Configuration.Components
{
    class SECURITY_X509_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[] {
            typeof (Security.X509.X50XCertificate),
            typeof (Security.X500.ObjectIdentifiers),
            typeof (Security.X500.DistinguishedName),
            typeof (Security.X509.X509Certificate2Extensions4771),
            typeof (Security.X509.X50XValidationEventArgs),
            typeof (Security.CertificateManager),
            typeof (Security.X509.X509CertificateBuilder) };
    }
}
