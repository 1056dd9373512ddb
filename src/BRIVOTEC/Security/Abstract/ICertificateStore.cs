/*
 * Declares a certificate store keyed by subject, where registration returns a bool and lookups
 * yield either a certificate or its CertificateSubjectStatus.
 */
using System.Collections.Generic;

using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Abstract
{
    public interface ICertificateStore
    {
        IEnumerable<CertificateSubjectStatus> Certificates { get; }
        bool RegisterCertificate(Certificate certificate);
        CertificateSubjectStatus LookupSubjectStatus(Subject subject);
        Certificate LookupSubjectCertificate(Subject subject);
        /// <summary>
        /// Unlike LookupSubjectCertificate, this lookup is narrowed to the certificate issued by
        /// the given signer.
        /// </summary>
        Certificate LookupCertificate(Subject subject, Subject signer);
        Certificate[] GetPeerCertificates(Subject subject);
        bool AreMutuallyTrusting(Subject left, Subject right);
        Subject GetOtherNodeCert4765(string keyid, string name);
    }
}
