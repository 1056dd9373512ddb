/*
 * Collects, for one subject, the latest signature from each signer, keyed case-insensitively by
 * the signer's key identifier, and derives from them a combined certificate and a vote summary.
 * RegisterCertificate keeps a signature only when it is the signer's first or is newer than the
 * one stored. On any change it calls Invalidate, which drops the cached certificate and replaces
 * the lazy status, so both are rebuilt on their next read. The _signers dictionary also serves as
 * the lock for all of this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Logging;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Store
{
    internal class SubjectEntry
    {
        /// <summary>
        /// Cached across reads until the next Invalidate.
        /// </summary>
        public CubeNetCertificate           Certificate => ValidateCertificate(); 

        public string                       KeyIdentifier => Subject.PublicKey.KeyIdentifier;

        public string                       NetworkName => Subject.NetworkName;

        public Subject                      Subject { get; }

        /// <summary>
        /// Computed on first read by ComputeStatus and reused until Invalidate swaps in a new Lazy.
        /// </summary>
        public CertificateSubjectStatus     Status => _status.Value;

        public CubeNetCertificateStore      Store { get; }

        public SubjectEntry(CubeNetCertificateStore store, Subject subject)
        {
            _id         = ObjectNumberFactory.GetNextID();
            Store       = store ?? throw new ArgumentNullException();
            Subject     = subject ?? throw new ArgumentNullException(nameof(subject));

            // Identifiers that differ only in letter case share one signer slot.
            _signers    = new Dictionary<string, SignerEntry>(StringComparer.InvariantCultureIgnoreCase);

            // Sets up the empty cache and the lazy status before the first read.
            Invalidate();
        }

        protected bool Verbose => Common.ClassTrace.IsTraceEnabled(typeof(BRIVOTECCertificateStoreTraceFlag));

        public override string ToString() => GetType().Name + "(" + Store.Tag + "," + Subject.NetworkName + "," + _id.ToString() + ")";

        public void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Common.Log.Create(severity).WithHeader("[{0,-30}] {1}", new object[] { this, message }).WithData(data).Submit();
            }
        }


        void Invalidate()
        {
            lock(_signers)
            {
                _certificate    = null;
                _status         = new Lazy<CertificateSubjectStatus>(ComputeStatus);
            }
        }

        internal CubeNetCertificate GetCertificate(IEnumerable<Signature> signatures)
        {
            var                             cert = new CubeNetCertificate();

            // No Disposition is set here; the certificate holds just the given signatures.
            cert.ContingentRestriction      = Store.ContingentName;
            cert.Signatures                 = signatures.ToArray();
            cert.Subject                    = Subject;

            return cert;
        }

        CubeNetCertificate                  ValidateCertificate()
        {
            CubeNetCertificate              cert;

            lock (_signers)
            {
                if (_certificate == null)
                {
                    // Every stored signature goes in, whatever its vote.
                    IEnumerable<Signature>      good = _signers.Values.Select(s => s.Signature).ToArray();

                    _certificate = GetCertificate(good);
                }

                cert = _certificate;
            }


            return cert;
        }

        public bool RegisterCertificate(CubeNetCertificate certificate)
        {
            bool                            result = false;

            // A certificate without signatures changes nothing and returns false.
            var                             signatures = certificate.Signatures ?? Enumerable.Empty<Signature>();
 
            DebugVerifier.Assert(certificate.Subject.NetworkName == NetworkName);
            DebugVerifier.Assert(signatures.All(s => s.Status == CertificateValidationResult.Validated));


            lock(_signers)
            {
                foreach(var signature in signatures)
                {
                    // A self-signature has no key of its own, so it is keyed by the subject's own
                    // identifier.
                    var         key = (signature.PublicKey ?? certificate.Subject.PublicKey).KeyIdentifier; // handle self-signer
                    bool        updating;
                    bool        existing;

                    if(_signers.TryGetValue(key, out var signer))
                    {
                        // Only a strictly newer signature replaces the stored one; e.g. with a
                        // stored time of 10, an incoming 12 replaces it, while 10 or 8 is ignored.
                        updating     = signer.Signature.TimeCreated < signature.TimeCreated;
                        existing     = true;
                    }
                    else
                    {
                        updating     = true;
                        existing     = false;
                    }

                    if(updating)
                    {
                        // The certificate's single disposition becomes the vote of every signer it
                        // updates.
                        signer       = new SignerEntry(this, signature, certificate.Disposition);
                          
                        _signers[key] = signer;

                        Trace(Verbose, existing ? LogSeverity.Information : LogSeverity.Debug, "R5217-01: signer " + DigestFormatter.To7String(key) + " " + (existing ? "updated" : "added") + " (" + _signers.Count + ").");

                        result       = true;
                    }
                }

                if (result)
                {
                    // One invalidation after the loop covers all changed signers.
                    Invalidate();
                }
            }

            return result;
        }

        public SignerEntry GetSignerEntry(Subject signer)
        {
            // Looked up by key identifier alone, so the signer's name plays no part.
            var                 key = signer.PublicKey.KeyIdentifier; 

            SignerEntry         result;

            lock(_signers)
            {
                _signers.TryGetValue(key, out result);
            }

            return result;
        }

        CertificateSubjectStatus ComputeStatus()
        {
            List<SignerEntry>                    signers;
            var                                  result = new CertificateSubjectStatus();

            result.Subject = Subject;
            
            lock(_signers)
            {
                // Snapshot taken under the lock; the grouping below runs on the copy.
                signers         = _signers.Values.ToList();
            }

            // Splits signers into accept votes and all others. E.g. two Accept signers at times 5
            // and 9 plus one other give 2 accept, 1 reject and LastTimeSigned 9; with no accept
            // vote, LastTimeSigned keeps its default.
            foreach(var group in signers.GroupBy(e => e.IsActive))
            {
                if(group.Key)
                {
                    result.LastTimeSigned           = group.Max(e => e.Signature.TimeCreated);
                    result.NumberOfAcceptVoters     = group.Select(e => e.Signature).Count();
                }
                else
                {
                    result.NumberOfRejectVoters     = group.Select(e => e.Signature).Count();
                }
            }

            // Lists the key of every signer whatever its vote; self-signers show the subject's own
            // key.
            result.Signers  = signers.Select(s => s.Signature.PublicKey).ToArray();

            return result;
        }

        readonly Dictionary<string, SignerEntry>    _signers;

        Lazy<CertificateSubjectStatus>              _status;
        CubeNetCertificate                          _certificate;
        /// <summary>
        /// Sequence number from ObjectNumberFactory, used only in ToString.
        /// </summary>
        int                                         _id;
    }
}
