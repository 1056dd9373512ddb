using DORLERIA.Exceptions;
using DORLERIA.Security.Abstract;
using Common;
using Common.Statistics;
using Security.Context;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace DORLERIA.Security
{
    /// <summary>
    /// This class defines a certificate collection with provisioning
    /// of extended information about each sorted certificate entry.
    /// Certificate entries are indexed by the certificate hash.
    /// </summary>
    public class PfxCertificateValidator
    {
        /// <summary>
        /// Type <see cref="CertificateEntry"/> is an internal structure
        /// defining certificate(s) that have a chain extrapolated to
        /// be accepted as trusted.
        /// </summary>
        protected class CertificateEntry : ICertificateEntry
        {
            /// <summary>
            /// The unique certificate hash.
            /// </summary>
            public byte[] CertHash { get; }

            /// <summary>
            /// The <see cref="ISecurityContext"/> parsed from a PFX document.
            /// </summary>
            public ISecurityContext Credential => _credential;

            /// <summary>
            /// Return true if X509 certificate(s) have been defined.
            /// </summary>
            public bool HasCertificate => _givencertlist != null;

            /// <summary>
            /// Chain is built lazily, so reading this runs chain validation on first access and
            /// rethrows its failure; element 0 is the end certificate.
            /// </summary>
            public X509Certificate2 Certificate => Chain[0];

            /// <summary>
            /// The C-tor of type <see cref="CertificateEntry"/>
            /// initializes a new instance.
            /// </summary>
            /// <param name="parent"></param>
            /// <param name="certhash">The unique certificate hash</param>
            public CertificateEntry(PfxCertificateValidator parent, byte[] certhash)
            {
                Parent = parent;
                _assertions = new Dictionary<DORLERIACertificateUsage,Assertion>();

                // no given certificate
                CertHash = certhash ?? throw new ArgumentNullException(nameof(certhash));

                // no certificate chain value defined yet
                Invalidate();
            }

            /// <summary>
            /// The <see cref="Chain"/> property returns the initialized certificate
            /// chain. The first entry is the given client certificate; the last 
            /// entry should be the trusted CA certificate, or a self-signed entry,
            /// if no intermeidate CA is available.
            /// </summary>
            public X509Certificate2[] Chain => _chain.Value;

            /// <summary>
            /// Only recorded here; acceptance in ShouldAccept never consults this value, so a
            /// reported policy error does not by itself reject the entry.
            /// </summary>
            public SslPolicyErrors PolicyErrors { get; private set; }

            /// <summary>
            /// The <see cref="ShouldAccept(DORLERIACertificateUsage)"/> method returns
            /// true if well-known assertions indicates that the certificate chain
            /// should be accepted.
            /// </summary>
            /// <param name="purpose"></param>
            /// <returns></returns>
            public bool ShouldAccept(DORLERIACertificateUsage purpose)
            {
                // Any failure below, including a rejected or unresolvable chain, leaves this
                // false, so an entry accepts only after a successful build and a true assertion.
                var accept = false;
                try
                {
                    // should block until validated
                    _ = Chain;
                    // The assertion table is read under the same lock as SetAccept, so an explicit
                    // decision made on another thread is seen atomically.
                    lock (_syncroot)
                    {
                        // A purpose with no assertion at all counts as not accepted, not as an
                        // error.
                        if (_assertions.TryGetValue(purpose, out var assertion))
                        {
                            accept = assertion.IsAsserted;
                        }
                    }
                }
                catch (Exception e)
                {
                    // If the entry was never given certificates, _givencertlist is null here and
                    // this call runs on a null list while reporting the failure.
                    Parent.Warning($"W5105-15: PFX certificate validation error:", 
                        e, _givencertlist.ToDebugString());
                    accept = false;
                }
                return accept;
            }

            /// <summary>
            /// The <see cref="SetAccept(DORLERIACertificateUsage, bool)"/> assigns
            /// a desired acceptance value.
            /// </summary>
            /// <param name="purpose"></param>
            /// <param name="accept"></param>
            /// <returns></returns>
            public bool SetAccept(DORLERIACertificateUsage purpose, bool accept = true)
            {
                // An explicit assertion overwrites any certificate-derived one for the same
                // purpose, and UpdateUsage never removes explicit assertions on a later
                // revalidation.
                lock (_syncroot)
                {
                    _assertions[purpose] = new Assertion(accept, AssertionOrigin.Explicit);
                }
                // Always true; the caller uses the result only to decide whether to trace.
                return true;
            }

            /// <summary>
            /// The <see cref="Report(SslPolicyErrors)"/> can be used to report 
            /// SSL policy errors after a remote certificate verification.
            /// </summary>
            /// <param name="sslPolicyErrors"></param>
            public void Report(SslPolicyErrors sslPolicyErrors)
            {
                PolicyErrors = sslPolicyErrors;
            }

            /// <summary>
            /// The <see cref="SetCertificate(IEnumerable{X509Certificate2})"/> assigns
            /// a certificate entry with defined full list of certificate
            /// contained in a certificate chain. The client certificate is
            /// listed first and the trust anchor or self-signed certificate
            /// last.
            /// </summary>
            /// <param name="certlist"></param>
            /// <exception cref="ArgumentException"></exception>
            public void SetCertificate(IEnumerable<X509Certificate2> certlist)
            {
                // Null and empty lists are both rejected, so an entry never holds an empty given
                // list and Chain[0] stays addressable after a build.
                if (certlist?.Any() != true)
                {
                    throw new ArgumentException("E5030-04: non-empty certificate list required.");
                }
                // Swapping the list and resetting the lazy chain under one lock keeps a reader
                // from pairing a new list with a chain built from the old one.
                lock (_syncroot)
                {
                    // need a private copy here that is a strict subset
                    _givencertlist = certlist
                        .Select(CloneCertificate)
                        .ToArray();

                    // we need to invalidate the chain
                    Invalidate();
                }
            }

            /// <summary>
            /// Internal helper to clone a certificate, keeping any private key.
            /// </summary>
            /// <param name="certificate"></param>
            /// <returns></returns>
            private X509Certificate2 CloneCertificate(X509Certificate2 certificate)
            {
                // Rebuilding from RawData detaches the copy from the caller's instance, so
                // disposing the argument later does not affect the entry.
                var clone = new X509Certificate2(certificate.RawData);
                if (certificate.HasPrivateKey)
                {
                    // The key is registered, then the certificate is copied with it, a copy of
                    // its own: Mono drops a key handed on through CopyWithPrivateKey when one of
                    // its private parameters begins with a zero byte.
                    PrivateKeyManager.RegisterPrivateKey(certificate);
                    clone = new X509Certificate2(certificate);
                }
                return clone;
            }

            /// <summary>
            /// The <see cref="AssociateCredential(Func{X509Certificate2[], ISecurityContext})"/>
            /// associates a entry with a one-time defined credential context. This requires
            /// that there be at least one certificate defined, and that the associated
            /// credential was not previously assigned.
            /// </summary>
            /// <param name="factory"></param>
            public ISecurityContext AssociateCredential(Func<X509Certificate2[],ISecurityContext> factory)
            {
                // The factory runs at most once per entry; later calls return the first context
                // even if given another factory, and a null factory just returns what is stored.
                lock (_syncroot)
                {
                    if (_credential == null && factory != null)
                    {
                        // Reading Chain here can run the full validation while the entry lock is
                        // held, and a rejected chain propagates out of this call.
                        _credential = factory(Chain);
                    }
                    return _credential;
                }
            }

            /// <summary>
            /// Internal entry invalidation method.
            /// </summary>
            private void Invalidate()
            {
                // A fresh Lazy with the default thread-safe mode means concurrent first readers
                // share one ValidateChain run, and a thrown exception is cached and rethrown on
                // every later read until the next Invalidate.
                _chain = new Lazy<X509Certificate2[]>(ValidateChain);
            }

            /// <summary>
            /// <see cref="ValidateChain()"/> is the core of this class that provides
            /// certificate chain validation. The method extracts the given client
            /// certificate and resolves the given certificate chain. The result of
            /// this method validation results in a certificate chain, or nothing.
            /// The certificate chain is an ordred list of certificate, starting with
            /// the client certificate and ending with the trust anchor (CA) certificate.
            /// </summary>
            /// <returns>validated X509 certificate chain, or nothing</returns>
            private X509Certificate2[] ValidateChain()
            {
                // An entry created by GetEntry but never given certificates fails here, and the
                // Lazy caches this failure.
                if (_givencertlist == null)
                {
                    throw new InvalidOperationException("E5030-05: no certificate(s) available.");
                }
                using (var perf = new PerformanceEvent(new[] { "Security.Certificate.ChainValidation" }))
                {
                    // Parent.Protection is passed as the trust manager, so root trust and the
                    // issuer cache come from the protection service.
                    var builder = new PfxChainValidator(Parent.Protection, _givencertlist);
                    // On a failed build no assertions are updated, so earlier certificate-derived
                    // assertions remain but ShouldAccept still fails because reading Chain throws.
                    if (!builder.Build())
                    {
                        perf.AddEventKey("Security.Certificate.Rejected");
                        throw new CertificateRejectedException(
                            $"E5072-14: certificate {CertHash.ToHex()} not accepted.", 
                            builder.Error);
                    }

                    // Assertions come only from the first certificate's extended key usages;
                    // issuer certificates contribute none.
                    var assertions = Parent.ExtractAssertions(builder.CertificateChain);

                    // update assertions
                    UpdateUsage(assertions);

                    // ok
                    var chain = builder.CertificateChain;
                    // This reads _assertions without taking _syncroot, so it can run alongside
                    // SetAccept on another thread.
                    Parent.Trace(Parent.Verbose, LogSeverity.Information,
                        $"M5030-06: certificate {chain[0].Subject.Quote()} ({CertHash.ToHex()}) " +
                        $"accepted:",  chain.ToDebugString(),
                        _assertions.Select(a=>a.Key.ToString()+" ("+a.Value.Origin.ToString()+")").ToSeparatorList("\n"));

                    // notify
                    Parent.RegisterEntryCertificate(this, chain);

                    // return the certificate chain
                    return chain;
                }
            }

            /// <summary>
            /// Update the assertions, removing certificate-derived 
            /// assertions that are no longer current and adding
            /// newly discovered assertions.
            /// </summary>
            /// <param name="usages"></param>
            private void UpdateUsage(HashSet<DORLERIACertificateUsage> usages)
            {
                // ra starts as every discovered usage and keeps those not yet present; rd collects
                // certificate-origin assertions no longer supported. For usages {Server} with
                // existing {Server:Certificate, Client:Certificate, Client2:Explicit}, ra ends
                // empty and rd = {Client}.
                var ra = new HashSet<DORLERIACertificateUsage>(usages);
                var rd = new HashSet<DORLERIACertificateUsage>();

                // Removals and additions are deferred to the loops below because a Dictionary
                // cannot be changed while it is enumerated.
                foreach (var kvp in _assertions)
                {
                    if (usages.Contains(kvp.Key))
                    {
                        // known
                        ra.Remove(kvp.Key);
                    }
                    else
                    {
                        // unknown
                        if (kvp.Value.Origin == AssertionOrigin.Certificate)
                        {
                            // Explicit assertions are kept even when the certificate no longer
                            // lists that usage.
                            rd.Add(kvp.Key);
                        }
                    }
                }
                foreach (var kv in rd)
                {
                    // remove origin Certificate but stale
                    _assertions.Remove(kv);
                }
                // A usage already present, whatever its origin, is not replaced, so an explicit
                // false survives a certificate that asserts the usage.
                foreach (var kv in ra)
                {
                    // add assertion
                    _assertions.Add(kv, new Assertion(true, AssertionOrigin.Certificate));
                }
            }

            public override string ToString() => CertHash.ToHex();

            private readonly object _syncroot = new object();
            private readonly Dictionary<DORLERIACertificateUsage, Assertion> _assertions;
            private X509Certificate2[] _givencertlist;
            private ISecurityContext _credential;
            private Lazy<X509Certificate2[]> _chain;
            private PfxCertificateValidator Parent { get; }
        }

        /// <summary>
        /// The <see cref="AssertionOrigin"/> enum defines a value for the
        /// origin of an acceptance assertion. Origin indicates if the
        /// assertion was derived from an associated certificate (typically
        /// a client certificate ExtendedKeyUsage assertion)
        /// </summary>
        protected enum AssertionOrigin { Certificate, Explicit };

        /// <summary>
        /// Type <see cref="Assertion"/> defines a Boolean assertion that
        /// a certificate may be accepted.
        /// </summary>
        protected class Assertion
        {
            public bool IsAsserted { get; }
            public AssertionOrigin Origin { get; }
            public Assertion(bool accept, AssertionOrigin origin)
            {
                Origin = origin;
                IsAsserted = accept;
            }
        }

        /// <summary>
        /// Property <see cref="AcceptAll"/> can be used to unconditionally accept
        /// certificates. <b>AcceptAll exists for testing purposes only.</b>
        /// Although these entries are recognized, you should not
        /// use this option in production.
        /// </summary>
        public bool AcceptAll { get; set; }

        /// <summary>
        /// The <see cref="AllEntries"/> property enumerates all entries in the
        /// <see cref="PfxCertificateValidator"/> object.
        /// </summary>
        public IEnumerable<ICertificateEntry> AllEntries => GetAllEntries();

        /// <summary>
        /// A snapshot copy is returned so callers can enumerate without holding the lock while
        /// entries are being added.
        /// </summary>
        private IEnumerable<ICertificateEntry> GetAllEntries()
        {
            lock (_certificates)
            {
                return _certificates.Values.ToArray();
            }
        }

        /// <summary>
        /// Property <see cref="Certificates"/> exposes the current certificate
        /// list.
        /// </summary>
        protected IReadOnlyDictionary<byte[], CertificateEntry> Certificates => _certificates;

        /// <summary>
        /// Property <see cref="ID"/> is the unique instance number of this object.
        /// </summary>
        private int ID { get; }

        /// <summary>
        /// Property <see cref="Verbose"/> indicates an explicit class trace is set.
        /// </summary>
        public bool Verbose => ClassTrace.IsTraceEnabled(typeof(PfxCertificateValidator));

        /// <summary>
        /// ID separates instances in trace headers, which are padded to 30 characters by Trace.
        /// </summary>
        public override string ToString() => GetType().Name + "(" + ID + ")";

        /// <summary>
        /// The <see cref="Trace(bool, LogSeverity, string, object[])"/> method can be
        /// used to analyze certificate chain validation operation.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="severity"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            // The condition is checked before building the log record so disabled traces cost only
            // the call.
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader($"[{{0,-30}}] {{1}}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// The <see cref="Trace(bool, string, object[])"/> method with defaulted
        /// severity is used to analyze certificate chain validation operations.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Trace(condition, LogSeverity.Debug, message, data);
            }
        }

        /// <summary>
        /// The <see cref="Warning(bool, string, object[])"/> method is used
        /// to report a non-critical condition that was encountered.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning()
                    .WithHeader(message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// The <see cref="Warning(string, object[])"/> method is used to
        /// report a non-critical condition that was encountered.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        protected void Warning(string message, params object[] data)
        {
            Warning(true, message, data);
        }

        /// <summary>
        /// The C-tor of type <see cref="PfxCertificateValidator"/>
        /// initializes a new instance.
        /// </summary>
        internal PfxCertificateValidator(PfxProtectionService service)
        {
            ID = ObjectNumberFactory.GetNextID();
            // With no service given, a default protection service is created so Protection is
            // never null after construction.
            Protection = service ?? new PfxProtectionService();
            // Byte arrays compare by reference by default; the comparer makes two equal hashes
            // find the same entry.
            _certificates = new Dictionary<byte[], CertificateEntry>(new ByteArrayComparer());

            // The trust list is not loaded here; the first ShouldAccept or WasTrustListLoaded read
            // triggers it.
            InvalidateTrustList();
        }

        /// <summary>
        /// Property <see cref="Protection"/> is the <see cref="PfxProtectionService"/>
        /// in view.
        /// </summary>
        public PfxProtectionService Protection { get; set; }

        /// <summary>
        /// The <see cref="SetAccept(byte[], bool)"/> explicitly
        /// sets the client acceptance of the identified certificate (by hash).
        /// </summary>
        /// <param name="certhash">Certificate thumbprint</param>
        /// <param name="accept">defaults to true</param>
        public void SetAccept(byte[] certhash, bool accept = true)
        {
            // Only the ServerAuthentication purpose is set; a client-authentication check for the
            // same hash is unaffected.
            var result = GetEntry(certhash).SetAccept(DORLERIACertificateUsage.ServerAuthentication, 
                accept);
            if (result)
            {
                Trace(Verbose, LogSeverity.Success, $"M5258-24: certificate {certhash.ToHex()} set accept.");
            }
        }

        /// <summary>
        /// The <see cref="ShouldAccept(DORLERIACertificateUsage, X509Certificate2, X509Chain, SslPolicyErrors)"/> 
        /// method returns true if the given <see cref="X509Certificate2"/> should be 
        /// acceptable as indicated by the .NET certificate purpose list.
        /// </summary>
        public bool ShouldAccept(
            DORLERIACertificateUsage purpose, 
            X509Certificate2 certificate,
            X509Chain chain = null,
            SslPolicyErrors sslPolicyErrors = SslPolicyErrors.None)
        {
            // Unspecified would never match an assertion and would always reject, so it is refused
            // outright.
            if (purpose == DORLERIACertificateUsage.Unspecified)
            {
                throw new ArgumentException("E5030-08: purpose specification required.");
            }
            // initialize chain (once)
            _ = _trustlistloaded.Value;

            // we cannot ValidateChain the cert from here because it prohibits
            // interactive formation of a certificate chain; thus we can only
            // lookup our local store for a certificate chain we know
            var accept = false;
            // GetCertHash yields the same bytes as the entry key, so repeated handshakes with one
            // certificate share an entry and its cached chain result.
            var entry = GetEntry(certificate.GetCertHash());
            // A certificate list already set is kept, so a fuller chain registered earlier through
            // GetChain is not replaced by this single certificate.
            if (!entry.HasCertificate)
            {
                entry.SetCertificate(new[] { certificate });
            }

            // tell the entry whatever SSL reports about the certificate
            entry.Report(sslPolicyErrors);

            // we can now close the associated entity
            accept = entry.ShouldAccept(purpose) || AcceptAll;
            
            // Rejections are always logged as warnings; acceptances only when verbose tracing is
            // on.
            Trace(Verbose || !accept, accept ? LogSeverity.Debug : LogSeverity.Warning,
                $"M4830-13: certificate {certificate.ToPrintableString()} usage " +
                $"{purpose.ToString().Quote()} {(accept ? "accepted" : $"rejected ({sslPolicyErrors.ToString()})")}.", 
                Log.GetStackTrace());
            return accept;
        }

        /// <summary>
        /// The <see cref="GetChain(IEnumerable{X509Certificate2})"/> method returns a
        /// fully resolved <see cref="X509Chain"/> object when given a complete or 
        /// partial certificate chain.
        /// </summary>
        /// <param name="argcerts"></param>
        /// <returns></returns>
        public X509Certificate2[] GetChain(
            IEnumerable<X509Certificate2> argcerts)
        {
            // select the client certificate (first in list)
            var certificate = X509ChainValidator.SelectEndCertificate(argcerts);
            // The entry is keyed by the end certificate hash, so later calls with a different
            // partial list for the same certificate reuse the first list.
            var entry = GetEntry(certificate.GetCertHash());
            if (!entry.HasCertificate)
            {
                // register partial certificate list (if any)
                entry.SetCertificate(argcerts);
            }

            // should block until validated
            return entry.Chain.ToArray();
        }

        /// <summary>
        /// The <see cref="GetCertificateEntry(IEnumerable{X509Certificate2})"/> method returns a
        /// fully resolved <see cref="ICertificateEntry"/> object (test hook).
        /// </summary>
        /// <param name="argcerts"></param>
        /// <returns></returns>
        public ICertificateEntry GetCertificateEntry(
            IEnumerable<X509Certificate2> argcerts)
        {
            // select the client certificate (first in list)
            var certificate = X509ChainValidator.SelectEndCertificate(argcerts);
            // Same lookup as GetChain, but the chain is not forced; validation happens when the
            // caller first reads Chain or ShouldAccept.
            var thumbprint = certificate.GetCertHash();
            var entry = GetEntry(thumbprint);
            if (!entry.HasCertificate)
            {
                // register partial certificate list (if any)
                entry.SetCertificate(argcerts);
            }
            return entry;
        }

        /// <summary>
        /// The <see cref="LookupKeyIdentifier(string)"/> method returns a
        /// <see cref="CertificateEntry"/> that matches the key identifier.
        /// </summary>
        /// <param name="keyid">B32 key identifier</param>
        public ICertificateEntry LookupKeyIdentifier(string keyid)
        {
            // Only entries whose chain validated successfully appear here, since registration
            // happens at the end of ValidateChain; an unknown id returns null.
            lock (_keymap)
            {
                if (_keymap.TryGetValue(keyid, out var entry))
                {
                    return entry;
                }
                return null;
            }
        }

        /// <summary>
        /// The <see cref="ExtractAssertions(X509Certificate2[])"/> method loads known
        /// certificates for client authentication, making them known trust anchors.
        /// The assertion(s) are extracted from the X509 certificate's enhanced key
        /// usage extensions.
        /// </summary>
        /// <param name="certlist"></param>
        /// <returns></returns>
        protected HashSet<DORLERIACertificateUsage> ExtractAssertions(X509Certificate2[] certlist)
        {
            // certlist[0] is the end certificate; an empty array throws here, though a built chain
            // always has one.
            var client = certlist[0];
            var hs = new HashSet<DORLERIACertificateUsage>();
            foreach (var ext in client.Extensions)
            {
                if (ext is X509EnhancedKeyUsageExtension eku)
                {
                    foreach (var oid in eku.EnhancedKeyUsages)
                    {
                        // .. certificate assertion(s)
                        switch (oid.Value)
                        {
                            // Any other key-usage identifier is ignored, so a certificate with
                            // none of these two yields an empty set and is accepted for no purpose
                            // unless set explicitly.
                            case "1.3.6.1.5.5.7.3.1":
                                // "Server authentication"
                                hs.Add(DORLERIACertificateUsage.ServerAuthentication);
                                break;
                            case "1.3.6.1.5.5.7.3.2":
                                // "Client authentication"
                                hs.Add(DORLERIACertificateUsage.ClientAuthentication);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return hs;
        }

        /// <summary>
        /// The <see cref="GetEntry(byte[])"/> returns the <see cref="CertificateEntry"/>
        /// that matches the given key. If no such entry exists, a new entry is 
        /// created and registered in the validator object.
        /// </summary>
        /// <param name="key">unique key (certificate hash)</param>
        /// <returns></returns>
        protected CertificateEntry GetEntry(byte[] key)
        {
            CertificateEntry result;
            // Lookup and insertion happen under one lock so concurrent callers with the same hash
            // receive the same entry.
            lock (_certificates)
            {
                if (!_certificates.TryGetValue(key, out result))
                {
                    result = new CertificateEntry(this, key);
                    _certificates.Add(key, result);
                    Trace(Verbose, $"M5143-03: certificate {key.ToHex()} entry created.");
                }
            }
            return result;
        }

        /// <summary>
        /// The <see cref="RegisterEntryCertificate(CertificateEntry, X509Certificate2[])"/>
        /// method is invoked after a new certificate entry is created. This situation
        /// arises when establishing a new security session.
        /// </summary>
        /// <param name="entry">new entry</param>
        /// <param name="result">certificate list</param>
        private void RegisterEntryCertificate(CertificateEntry entry, X509Certificate2[] result)
        {
            // Keyed by the end certificate's key identifier; a later entry with the same
            // identifier replaces the earlier mapping.
            var cert = result.First();
            var key = cert.GetDORLERIAKeyIdentifier().ToBase32();
            lock (_keymap)
            {
                // associate key id with a new entry
                _keymap[key] = entry;
            }
        }

        /// <summary>
        /// The <see cref="InvalidateTrustList"/> method will invalidate the
        /// revocation list and related data.
        /// </summary>
        protected void InvalidateTrustList()
        {
            // Replacing the Lazy makes the next access reload; readers that already fetched the
            // old one keep its result.
            _trustlistloaded = new Lazy<bool>(ValidateTrustList);
        }

        /// <summary>
        /// Property <see cref="WasTrustListLoaded"/> returns true if the trust and
        /// certificate revocation list was successfully loaded. False indicates that
        /// the trust list was not (or could not) be loaded. This condition can result
        /// in untrusted certificate chains.
        /// </summary>
        public bool WasTrustListLoaded => _trustlistloaded.Value;

        /// <summary>
        /// Internal virtual validate method is called the inital time a certificate
        /// or certificate chain is requested to be trust.
        /// </summary>
        protected virtual bool ValidateTrustList() => true;

        /// <summary>
        /// Locked as its own monitor in GetEntry and GetAllEntries; the same object is exposed
        /// through Certificates without that lock.
        /// </summary>
        private readonly Dictionary<byte[], CertificateEntry> _certificates;
        private readonly Dictionary<string,CertificateEntry> _keymap = new Dictionary<string, CertificateEntry>();
        private Lazy<bool> _trustlistloaded;
    }
}
