using System;
using System.Collections.Generic;

using BRIVOTEC.Network;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Store;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// Holds the network certificates of a contingent, kept per subject and signer.
    /// </summary>
    public interface ICertificateStore
    {
        IEnumerable<CertificateSubjectStatus> Certificates { get; }
        DateTime LastModified { get; }
        event CertificateStoreEventHandler SubjectChanged;
        /// <summary>
        /// True when the issuer has accepted the subject.
        /// </summary>
        bool Contains(NetworkAddress issuer, NetworkAddress subject);
        IEnumerable<CubeNetCertificate> GetAllCertificates();
        bool RegisterCertificate(CubeNetCertificate certificate);
        CertificateSubjectStatus LookupSubjectStatus(Subject subject);
        CubeNetCertificate LookupSubjectCertificate(Subject subject);
        CubeNetCertificate LookupCertificate(Subject subject, Subject signer);
        CubeNetCertificate[] GetPeerCertificates(Subject signer);
        bool AreMutuallyTrusting(Subject left, Subject right);
        /// <summary>
        /// The subject registered under the key identifier; with no name exactly one may be.
        /// </summary>
        Subject GetOtherNodeCert4765(string keyid, string name = null);
    }
}
