/*
 * Extends IDatabaseProtectionService with credential handling: creating one, opening one from
 * parameters, one certificate or a collection, loading one from a stream, and saving one.
 */
using DORLERIA.Security.Data;
using Security.P4363;
using Security.P4536;
using Security.Context;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security
{
    public interface IAONProtectionService:IDatabaseProtectionService
    {        
        PfxCertificateValidator Validator {get;}

        /// <summary>
        /// Unlike the OpenCredential overloads, creation returns a SecurityStatusResult rather than
        /// a security context.
        /// </summary>
        SecurityStatusResult CreateCredential(CredentialParameters p);

        ISecurityContext OpenCredential(CredentialParameters p);
        ISecurityContext OpenCredential(X509Certificate2 c);

        ISecurityContext OpenCredential(X509Certificate2Collection c);

        ISecurityContext Load(Stream certdata);

        void Save(ISecurityContext s, CredentialParameters p);
    }
}
