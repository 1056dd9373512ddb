/*
 * Builds and validates a certificate chain for a fixed set of given certificates, on the first
 * read of CertificateChain. A self-signed end certificate forms a one-element chain. Otherwise a
 * ChainBuilder runs with this object as its certificate store and calls back into FindIssuers and
 * IsTrustedRoot. Issuers come from the given set by name, narrowed by authority key identifier,
 * with AIA retrieval as a fallback. The Lazy caches the result or the failure, and Error exposes
 * the failure without throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using DORLERIA.Security.Chain;

using Common.Diagnostics;
using Common;
using Common.Logging;
using DORLERIA.Exceptions;
using Serialization.BER;
using Security.P4363;
using Security.P4363.Serialization;
using DORLERIA.Security.Abstract;
using Common.X509;
using DORLERIA.Validation;
using DORLERIA.Security.Data;

namespace DORLERIA.Security
{
    public class X509ChainValidator : ChainValidator, ICertificateStore
    {
        /// <summary>
        /// Built once by ValidateChain; the default Lazy mode caches a thrown exception too, so
        /// every later read of CertificateChain rethrows it.
        /// </summary>
        private Lazy<X509Certificate2[]> _selectedchain;
        private readonly X509Certificate2[] _givencerts;
        /// <summary>
        /// Filled only on the ChainBuilder path; it stays null for a self-signed end certificate,
        /// and also until the chain is first built, since reading Status does not trigger building.
        /// </summary>
        private X509ChainStatusFlags[] _beststatus;

        public bool EnableAIARetrieval { get; set; } = true;
        public override X509Certificate2[] CertificateChain => _selectedchain.Value;
        public override IEnumerable<X509ChainStatusFlags> Status => _beststatus;
        public Exception Error => GetError();
        /// <summary>
        /// ValidateChain reads this and, when it is null, sets it before building; a change after
        /// the chain was built has no effect.
        /// </summary>
        public ChainPolicy Policy { get; set; }

        public X509ChainValidator(IEnumerable<X509Certificate2> argcerts)
        {
            argcerts = argcerts ?? throw new ArgumentNullException(nameof(argcerts));
            _givencerts = argcerts.ToArray();
            _selectedchain = new Lazy<X509Certificate2[]>(ValidateChain);
        }
        private X509Certificate2[] ValidateChain()
        {
            X509Certificate2[] result = null;
            X509Certificate2 endcert = null;
            Exception error = null;
            // Only logs a warning; validation still runs on the current thread.
            if (null != SynchronizationContext.Current)
            {
                Warning(
                    true,
                    "W5124-04: chain validation not in a waitable context.");
            }
            try
            {
                endcert = SelectEndCertificate(_givencerts);
                if (endcert.IsSelfSigned())
                {
                    result = new X509Certificate2[] { endcert };
                }
                else
                {
                    Policy = Policy ?? SelectPolicy();
                    ChainBuilder builder = new ChainBuilder(this);
                    ChainResult cr = builder.Build(endcert, Policy);
                    bool trace = Verbose;
                    Trace(
                        trace,
                        "M5072-10: found " + cr.Candidates.Count.ToString() + " chain(s):",
                        cr.Candidates.Select(c => c.Item2.ToSeparatorList() + "\n" + c.Item1.ToDebugString()).ToArray());
                    // A builder result without status is recorded as PartialChain, so Status is
                    // not null on this path.
                    _beststatus = cr.BestStatus?.ToArray() ?? new X509ChainStatusFlags[]
                    {
                        X509ChainStatusFlags.PartialChain
                    };
                    // An invalid chain throws CertificateRejectedException listing the status
                    // flags, e.g. "(PartialChain)" when the builder returned no status.
                    if (!cr.IsValid)
                    {
                        throw new CertificateRejectedException(
                            "E5150-01: certificate " + endcert.ToPrintableString() + " chain validation failed (" + _beststatus.ToSeparatorList() + ").");
                    }
                    result = cr.BestChain.ToArray();
                }
            }
            catch (Exception x)
            {
                // The exception is kept only so the finally block can log at Error severity; it is
                // rethrown unchanged.
                error = x;
                throw;
            }
            finally
            {
                // Severity is Error after an exception, Warning when no chain resulted, and Trace
                // otherwise; endcert is still null if SelectEndCertificate threw.
                Trace(
                    (Verbose || ShowSummary),
                    error != null ? LogSeverity.Error : (null == result ? LogSeverity.Warning : LogSeverity.Trace),
                    "M5072-10: certificate " + endcert?.ToPrintableString() + " chain building " + (null != result ? "successful" : "failed") + ":",
                    _givencerts.ToDebugString(),
                    result?.ToDebugString(),
                    Log.GetStackTrace());
            }
            return result;

        }
        /// <summary>
        /// ChainBuilder calls this for each certificate that needs an issuer. The query is deferred
        /// LINQ, so Any, Count and the caller each re-run the name and key-identifier filters over
        /// the given set.
        /// </summary>
        IEnumerable<X509Certificate2> ICertificateStore.FindIssuers(X509Certificate2 cert)
        {
            bool hasissuer;
            IEnumerable<X509Certificate2> issuers = TryGetIssuerCertificates(cert);
            byte[] keyid = GetAuthorityKeyIdentifier(cert);
            // With an authority key identifier, only candidates whose subject key identifier
            // matches it byte for byte remain; without one, every same-name candidate stays and a
            // warning is logged.
            if (keyid != null)
            {
                issuers = issuers.Where(c => MatchSubjectKeyIdentifier(c, keyid));
            }
            else
            {
                Warning(
                    "W5072-05: certificate " + cert.Subject.Quote() + " has no AKI.");
            }
            hasissuer = issuers.Any();
            // The AIA fallback runs only when nothing local matched; its result replaces the empty
            // set without the key-identifier filter and is passed to OnAiaCertificates.
            if (!hasissuer && EnableAIARetrieval)
            {
                issuers = new AiaFetcher()
                    .FetchIssuers(cert, Policy);
                OnAiaCertificates(issuers);
            }
            hasissuer = issuers.Any();
            if (!hasissuer)
            {
                // A missing issuer is logged at Warning whatever the Verbose setting.
                Trace(
                    true,
                    LogSeverity.Warning,
                    "M5072-06: issuer " + TruncateNameForTrace(cert.Issuer).Quote() + " was NOT found in store.");
            }
            else
            {
                Trace(
                    Verbose,
                    LogSeverity.Trace,
                    "M5072-09: issuer " + TruncateNameForTrace(cert.Issuer).Quote() + " found " + issuers.Count().ToString() + " candidate(s):",
                    issuers.ToDebugString());
            }
            return issuers;
        }
        bool ICertificateStore.IsTrustedRoot(X509Certificate2 cert)
        {
            return OnIsTrustedRoot(cert);
        }
        /// <summary>
        /// Candidates are given certificates whose subject name equals the certificate's issuer
        /// name under DistinguishedNameComparer, which includes the certificate itself when its
        /// subject equals its issuer.
        /// </summary>
        protected virtual IEnumerable<X509Certificate2> TryGetIssuerCertificates(X509Certificate2 cert)
        {
            return _givencerts.Where(c => AreNamesEqual(c.SubjectName, cert.IssuerName));
        }
        protected virtual void OnAiaCertificates(IEnumerable<X509Certificate2> certs)
        {
            return;
        }
        /// <summary>
        /// The default trusts no root and logs a warning for each one it is asked about; subclasses
        /// override it to supply trust.
        /// </summary>
        protected virtual bool OnIsTrustedRoot(X509Certificate2 cert)
        {
            Warning("M5072-17: root certificate " + cert.GetCertHashString() + " is NOT trusted.");
            return false;
        }
        protected virtual X509ChainPolicy GetChainPolicy()
        {
            return new X509ChainPolicy();
        }
        private ChainPolicy SelectPolicy()
        {
            ChainPolicy policy = new ChainPolicy();
            return policy;
        }
        /// <summary>
        /// Prefers end-entity certificates, then self-signed ones. For {leaf, intermediate, root}
        /// with one end-entity, the leaf is returned; with no end-entity and only the root
        /// self-signed, the root; with neither, the first given certificate. An empty set, or two
        /// or more candidates in the chosen group, throws ApplicationException, so two end-entity
        /// certificates throw even when only one of them is self-signed.
        /// </summary>
        public static X509Certificate2 SelectEndCertificate(IEnumerable<X509Certificate2> certs)
        {
            int count;
            X509Certificate2 result;
            List<X509Certificate2> temp = certs.Where(c => c.IsEndEntity()).ToList();
            count = temp.Count;
            if (0 == count)
            {
                temp = certs.Where(c => c.IsSelfSigned()).ToList();
                count = temp.Count;
            }
            switch (count)
            {
                case 0:
                    result = certs.FirstOrDefault()
                        ?? throw new ApplicationException("E5072-03: end-certificate not found.");
                    break;
                case 1:
                    result = temp.First();
                    break;
                default:
                    throw new ApplicationException("E5072-04: multiple end-certificates.");
            }
            return result;
        }

        /// <summary>
        /// Parses the raw extension value as BER and returns the content of the first direct child
        /// tagged UniversalTags.CS0P; null when the certificate lacks the extension or no child
        /// carries that tag.
        /// </summary>
        private byte[] GetAuthorityKeyIdentifier(X509Certificate2 cert)
        {
            byte[] result = null;
            X509Extension x509ext = cert.Extensions["2.5.29.35"];
            if (null != x509ext)
            {
                BERNode aki = BERNode.Parse(x509ext.RawData);
                foreach (BERNode node in aki.Nodes)
                {
                    if ((GenericTag)node.Tag == (GenericTag)UniversalTags.CS0P)
                    {
                        result = node.Value;
                        break;
                    }
                }
            }
            return result;
        }
        private bool MatchSubjectKeyIdentifier(X509Certificate2 issuercert, byte[] keyid)
        {
            bool result;

            // An issuer without a subject key identifier never matches.
            byte[] issuerkeyid = issuercert.GetSKI();
            if (null != issuerkeyid)
            {
                result = keyid.SequenceEqual(issuerkeyid);
            }
            else
            {
                result = false;
            }
            return result;
        }
        protected bool AreNamesEqual(X500DistinguishedName left, X500DistinguishedName right)
        {
            return DistinguishedNameComparer.AreEqual(left, right);
        }
        /// <summary>
        /// Forces the lazy chain build and returns its exception, or null on success; because the
        /// Lazy caches the failure, repeated reads return the same exception without rebuilding.
        /// </summary>
        private Exception GetError()
        {
            Exception result = null;
            try
            {
                var tmp = CertificateChain;
            }
            catch (Exception x)
            {
                result = x;
            }
            return result;
        }
        /// <summary>
        /// Narrows by key identifier the same way FindIssuers does, then keeps only issuers for
        /// which X509SignatureValidator.CheckSignature(cert, issuer) is true; nothing runs until
        /// the result is enumerated.
        /// </summary>
        protected IEnumerable<X509Certificate2> CheckIssuerCertificates(X509Certificate2 cert, IEnumerable<X509Certificate2> issuers)
        {
            byte[] keyid = GetAuthorityKeyIdentifier(cert);
            if (keyid != null)
            {
                issuers = issuers.Where(c => MatchSubjectKeyIdentifier(c, keyid));
            }
            else
            {
                Warning(
                    "W5072-05: certificate " + cert.Subject.Quote() + " has no AKI.");
            }
            issuers = issuers.Where(i => X509SignatureValidator.CheckSignature(cert, i));
            return issuers;
        }
    }
}
