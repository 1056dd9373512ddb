/*
 * Keeps certificates per subject, indexed by network name plus public key identifier, and merges
 * the signatures of each registered certificate into that subject's SubjectEntry.
 * RegisterCertificate first has NetworkSecurity validate the certificate. It then lets the entry
 * keep only newer signatures, and on any change it stamps LastModified, reports to the security
 * monitor, indexes the entry by key identifier and raises SubjectChanged. Lookups never create
 * entries and answer from the signer votes stored per subject: single-signer certificates, mutual
 * trust, status and peer lists. Each dictionary is guarded by its own lock, and the store's locks
 * are taken before an entry's signer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Logging;

using BRIVOTEC.Exceptions;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Security.Store;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Network;

namespace BRIVOTEC.Security
{
    public class CubeNetCertificateStore : ICertificateStore
    {
        /// <summary>
        /// Optional label shown by ToString here and in each entry's ToString.
        /// </summary>
        public string                   Tag;


        /// <summary>
        /// Rebuilt on every read as a snapshot of each entry's status, taken under the _entries
        /// lock.
        /// </summary>
        public IEnumerable<CertificateSubjectStatus> 
                                        Certificates => GetCertificates();

        /// <summary>
        /// Null unless a derived class overrides it; each certificate an entry builds copies it
        /// into ContingentRestriction.
        /// </summary>
        public virtual string           ContingentName { get; }

        /// <summary>
        /// Set from a unique time source only when a registration changes some entry, and left at
        /// its default until then.
        /// </summary>
        public DateTime                 LastModified { get; private set; }

        public ISecurityProvider        NetworkSecurity { get; }

        public event CertificateStoreEventHandler   SubjectChanged;

        /// <summary>
        /// Entries keyed by DeriveIndexKey, so one name with two keys, or one key under two names,
        /// gives separate entries.
        /// </summary>
        readonly Dictionary<string, SubjectEntry>                           _entries;
        /// <summary>
        /// Maps a subject key identifier to every entry registered under it; one key can be shared
        /// by entries with different names.
        /// </summary>
        readonly Dictionary<string, HashSet<SubjectEntry>>                  _keymap;

        public CubeNetCertificateStore(ISecurityProvider security)
        {
            NetworkSecurity     = security ?? throw new ArgumentNullException();

            _entries            = new Dictionary<string, SubjectEntry>();
            _keymap             = new Dictionary<string, HashSet<SubjectEntry>>();
        }

        /// <summary>
        /// Evaluated on every call rather than cached.
        /// </summary>
        bool Verbose => Common.ClassTrace.IsTraceEnabled(typeof(BRIVOTECCertificateStoreTraceFlag));

        /// <summary>
        /// E.g. Tag "east" gives "CCS(east)"; with a null Tag the concatenation gives just "CCS".
        /// </summary>
        public override string ToString() => "CCS" + (Tag == null ? null : "(" + Tag + ")");

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if(condition)
            { 
                // The store's ToString is padded to 30 characters in the header so that messages
                // line up.
                Common.Log.Create(severity).WithHeader("[{0,-30}] {1}", new object[] { this, message }).WithData(data).Submit(); 
            }
        }

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                // The plain-message overload always logs at Information level.
                Trace(condition, LogSeverity.Information, message, data);
            }
        }

        /// <summary>
        /// True only when the issuer's signature recorded on the subject's entry is an accept vote.
        /// Addresses without a subject always give false.
        /// </summary>
        public bool Contains(NetworkAddress issuer, NetworkAddress subject)
        {
            bool result = false;

            if (issuer.HasSubject && subject.HasSubject)
            {
                if (GetEntry((Subject)subject, false)?.GetSignerEntry((Subject)issuer) is SignerEntry se)
                {
                    // The vote stored for the signer; a certificate built by LookupCertificate
                    // carries only the default disposition.
                    result = se.IsActive;
                }
            }

            // A negative answer logs as Warning and a positive one as Debug, both only when
            // verbose tracing is on.
            Trace(Verbose, result ? LogSeverity.Debug : LogSeverity.Warning, "M5230-12: contains (" + subject.NetworkName + " ← " + issuer.NetworkName + ") => " + result.ToString());
            
            return result;
        }

        public IEnumerable<CubeNetCertificate>  GetAllCertificates()
        {
            IEnumerable<CubeNetCertificate>     result;

            lock(_entries)
            {
                // Copied to a list inside the lock so callers iterate a snapshot; each entry's
                // Certificate holds all of its stored signatures.
                result  = _entries.Values.Select(s => s.Certificate).ToList();
            }

            return result;
        }


        public bool RegisterCertificate(CubeNetCertificate certificate) 
        {
            bool                            result;
            var                             subject = certificate.Subject;

            // Certificate registration requires at minimum the validation 
            // of signatures. With out that, a certificate would be considered inviolate.
            //
            EnsureSignaturesAreValid(certificate);

            // Runs after validation and before the entry is fetched or created, so an override
            // that throws refuses the certificate with no change to the store.
            OnBeforeRegister(certificate);

            CertificateSubjectStatus        oldstatus;
            // Creates the entry on first sight of this name-and-key pair, even if no signature is
            // then kept.
            var                             entry = GetEntry(subject);

            // True only when at least one signature was new or newer than the one stored for its
            // signer.
            result = entry.RegisterCertificate(certificate);

            if (result)
            {
                LastModified        = Common.UniqueTimeSource.GetUniqueTime();

                CUBESecurityMonitor.Report(SecurityEventCode.CertificateStoreChanged, certificate, this);

                oldstatus           = entry.Status;
                // Indexed only after a change; the HashSet absorbs repeat registrations of the
                // same entry.
                RegisterCertificateKey(entry, certificate);

                SubjectChanged?.Invoke(this, new CertificateStoreEventArgs(oldstatus));
            }

            return result;
        }

        /// <summary>
        /// Runs under the key map's lock, which lookups by key identifier take as well.
        /// </summary>
        void RegisterCertificateKey(SubjectEntry entry, CubeNetCertificate certificate)
        {
            // Indexed under the subject's own key, not under its signers' keys.
            var key = certificate.Subject.PublicKey.KeyIdentifier;

            lock(_keymap)
            {
                if (!_keymap.TryGetValue(key, out var entries))
                {
                    entries = new HashSet<SubjectEntry>();

                    _keymap.Add(key, entries);
                }

                entries.Add(entry);
            }
        }


        public CertificateSubjectStatus LookupSubjectStatus(Subject subject)
        {
            CertificateSubjectStatus            result = null;

            // Both checks matter, because DeriveIndexKey reads PublicKey.KeyIdentifier and a null
            // key would fail there.
            if(subject.NetworkName != null && subject.PublicKey != null)
            {
                result          = GetEntry(subject, false)?.Status;
            }

            // Never returns null; an unknown subject gets an empty status with zero votes.
            return result ?? new CertificateSubjectStatus();
        }

        public CubeNetCertificate LookupSubjectCertificate(Subject subject)
        {
            var                 result = (CubeNetCertificate)null; 

            // Gives the entry's cached certificate holding every stored signature, or null for an
            // unknown subject.
            if(GetEntry(subject, false) is SubjectEntry entry)
            {
                result          = entry.Certificate;
            }

            return result;
        }

        public CubeNetCertificate LookupCertificate(Subject subject, Subject signer)
        {
            var                 result = (CubeNetCertificate)null; 

            if (GetEntry(subject, false) is SubjectEntry entry)
            {
                if(entry.GetSignerEntry(signer) is SignerEntry se)
                {
                    // Builds a fresh certificate that holds only this signer's stored signature.
                    result   = entry.GetCertificate(new[] { se.Signature });                    
                }
            }

            return result;
        }

        public CubeNetCertificate[] GetPeerCertificates(Subject signer)
        {
            var                 result = new List<CubeNetCertificate>();

            lock(_entries)
            {
                // Scans every subject; each entry's signer lock is taken inside the _entries lock.
                foreach(var kv in _entries)
                {
                    var entry           = kv.Value;

                    if(entry.GetSignerEntry(signer) is SignerEntry se)
                    {
                        // Each certificate carries the signer's recorded vote.
                        var cert             = new CubeNetCertificate();

                        // Unlike LookupCertificate, the signer's disposition is copied, while
                        // ContingentRestriction is left unset.
                        cert.Disposition     = se.Disposition;
                        cert.Subject         = entry.Subject;
                        cert.Signatures      = new[] { se.Signature };

                        result.Add(cert);
                    }
                }
            }

            return result.ToArray(); 
        }

        public bool AreMutuallyTrusting(Subject left, Subject right)
        {
            bool                            result = false;

            if (GetEntry(left, false) is SubjectEntry le && GetEntry(right, false) is SubjectEntry re)
            {
                // Trust must hold both ways, with each subject carrying an accept vote from the
                // other's key; e.g. A accepted by B while B is rejected by A gives false.
                result              = le.GetSignerEntry(right) is SignerEntry lsig && lsig.IsActive && re.GetSignerEntry(left) is SignerEntry rsig && rsig.IsActive;
            }

            return result;
        }

        /// <summary>
        /// Resolves a key identifier to a subject. Without a name the key must map to exactly one
        /// entry, or it throws; with a name it gives the first entry of that name, or null. E.g.
        /// key k held by "a" and "b": a null name throws, and name "b" gives b's subject.
        /// </summary>
        public Subject GetOtherNodeCert4765(string keyid, string name)
        {
            Subject                 result = null;

            lock(_keymap)
            {
                if(_keymap.TryGetValue(keyid, out var entries))
                {
                    if (name == null)
                    {
                        if (1 < entries.Count)
                        {
                            throw new InvalidOperationException("E4765-03: multiple subject entries exist for given key-identifier.");
                        }
                        else
                        {
                            // A set is never empty once stored, because the entry that caused its
                            // creation is added at once.
                            result           = entries.First().Certificate.Subject;
                        }
                    }
                    else
                    {
                        result           = entries.Where(e => e.Subject.NetworkName == name)?.FirstOrDefault()?.Subject;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Hook for derived stores; the base does nothing.
        /// </summary>
        protected virtual void OnBeforeRegister(CubeNetCertificate certificate) { }

        void EnsureSignaturesAreValid(CubeNetCertificate certificate)
        {
            // Any result other than Validated aborts registration before the store changes.
            var                             status = NetworkSecurity.ValidateCertificate(certificate);

            if (status != CertificateValidationResult.Validated)
            {
                throw new NetworkCertificateException("E5230-05: certificate validation failed (" + status.ToString() + ").");
            }
        }


        /// <summary>
        /// With createif false an unknown subject gives null. With the default true, the entry is
        /// created and added under the _entries lock, so two callers cannot add the same key twice.
        /// </summary>
        SubjectEntry GetEntry(Subject subject, bool createif = true)
        {
            var                                  key = DeriveIndexKey(subject); 

            SubjectEntry                result;

            lock(_entries)
            {
                if(!_entries.TryGetValue(key, out result) && createif)
                {
                    result          = new SubjectEntry(this, subject);

                    _entries.Add(key, result);

                    Trace(Verbose, "M4068-04: subject [" + subject + "] entry created.");
                }
            }

            return result;
        }

        string DeriveIndexKey(Subject subject)
        {
            // E.g. name "node1" with key identifier "ab12" gives "node1:ab12".
            return subject.NetworkName + ":" + subject.PublicKey.KeyIdentifier;
        }

        IEnumerable<CertificateSubjectStatus>       GetCertificates()
        {
            IEnumerable<CertificateSubjectStatus>       result;

            lock (_entries)
            {
                // Status is read inside the lock, so any lazy recomputation runs while the store
                // is locked.
                result  = _entries.Values.ToList().Select(e => e.Status).ToList();
            }

            return result;
        }
    }
}
