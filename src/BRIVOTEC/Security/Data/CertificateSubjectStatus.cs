/*
 * Vote summary for one subject: accept and reject signer counts, latest accept time and every
 * signer's key; a default instance means there is no entry.
 */
using System;

using BRIVOTEC.Security;

namespace BRIVOTEC.Security.Data
{
    public class CertificateSubjectStatus
    {
        public Subject                      Subject;

        public int                          NumberOfAcceptVoters;

        public int                          NumberOfRejectVoters;

        public DateTime                     LastTimeSigned;

        public CubeNetPublicKeyInfo[]       Signers;

        public CertificateSubjectStatus() {}
    }
}
