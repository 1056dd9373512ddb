/*
 * Carries a subject status to SubjectChanged handlers; the status must not be null, and Subject is
 * read through it, so the two always agree.
 */
using System;

using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Store
{
    public class CertificateStoreEventArgs : EventArgs
    {
        public CertificateSubjectStatus     Status { get; }

        public Subject                      Subject => Status.Subject;

        internal CertificateStoreEventArgs(CertificateSubjectStatus status)
        {
            Status  = status ?? throw new ArgumentNullException(nameof(status));
        }
    }
}
