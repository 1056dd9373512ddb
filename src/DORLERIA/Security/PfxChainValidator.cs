using DORLERIA.Exceptions;
using DORLERIA.Security.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Common;
using Common.Collections;

namespace DORLERIA.Security
{
    /// <summary>
    /// The <see cref="PfxChainValidator"/> class validates full and 
    /// partial X509 certificate chains against provisioned trust authorities.
    /// During construction of the certificate chain, the base
    /// <see cref="X509ChainValidator"/> will query this class for
    /// certificate issuer certificates (and the corresponding certificate
    /// chain).
    /// </summary>
    public class PfxChainValidator : X509ChainValidator
    {
        /// <summary>
        /// Current user stores are searched before local machine ones, which sets the order of
        /// matches in LookupKeyStore.
        /// </summary>
        public static readonly StoreLocation[] StoreLocations =
        {
            StoreLocation.CurrentUser,
            StoreLocation.LocalMachine
        };

        public static readonly StoreName[] StoreNames =
        {
            StoreName.My,
            StoreName.Root,
            StoreName.CertificateAuthority
        };

        /// <summary>
        /// Property <see cref="Trust"/> provides access to the
        /// well-known trusted root certificates.
        /// </summary>
        public ICertificateTrustManager Trust { get; }

        /// <summary>
        /// Property <see cref="Cache"/> provides access to known
        /// certificate certificates (useful for performance).
        /// </summary>
        public ICertificateCache Cache { get; set; }

        /// <summary>
        /// Property <see cref="EnableCache"/> is set if the certificate
        /// cache should be used.
        /// </summary>
        public bool EnableCache { get; set; }

        /// <summary>
        /// Method <see cref="PostValidateChain(X509Certificate2[], X509Chain)"/>
        /// is invokded after construction of an X509 certificate chain.
        /// </summary>
        /// <param name="list">certificate list</param>
        /// <param name="chain">x509 certificate chain</param>
        protected override void PostValidateChain(X509Certificate2[] list, X509Chain chain)
        {
            // invoke debug/notification handler
            base.PostValidateChain(list, chain);

            // the last entry in this list should be a root 
            // trust certificate; if not, we don't trust the
            // certificate for any reason
            var last = list.Last();
            // Trust is checked only on the final certificate; a chain ending in an untrusted
            // self-signed certificate is rejected even if it built without error.
            if (!Trust.IsRootCertificate(last))
            {
                throw new CertificateTrustException(
                    $"E5050-06: certificate {last.Subject.Quote()} is not a trusted root.", null);
            }
        }

        /// <summary>
        /// Certificates fetched via authority information access are cached before the base runs,
        /// so later lookups can find them in phase 2.
        /// </summary>
        protected override void OnAiaCertificates(IEnumerable<X509Certificate2> certs)
        {
            // add to cache
            Trust?.Cache?.AddToCache(certs);

            // call base
            base.OnAiaCertificates(certs);
        }

        protected override bool OnIsTrustedRoot(X509Certificate2 cert)
        {
            return Trust.IsRootCertificate(cert);
        }


        /// <summary>
        /// The override <see cref="TryGetIssuerCertificates(X509Certificate2)"/> method
        /// is expected to resolve known and trusted issuer X509 certificates.
        /// This method will iterate over several specific locations in order to
        /// resolve an issuer (this is a non-standard X509 behavior). The understood
        /// order of iteration is:
        /// 
        /// (1) the certificate selected by the base-class (respecting AIA)
        /// (2) the in-memory certificate cache (if enabled)
        /// (3) the local key stores (if not specifically suppressed)
        /// (4) the trust provider root certificates (if any)
        /// 
        /// <b>Trust authority error correction (note)</b>. The method <i>will not</i>
        /// provide valid certificates in response to lookups that are explicitly 
        /// excluded by the policy. Examples are expired certificates or certificates 
        /// with alternative key-usage purpose.
        /// 
        /// </summary>
        /// <param name="cert">client certificate being validated</param>
        /// <returns>any matching parent(s)</returns>
        protected override IEnumerable<X509Certificate2> TryGetIssuerCertificates(X509Certificate2 cert)
        {
            // select issuer name (expected to match the AKI:KeyID value)
            var issuername = cert.IssuerName;
            // CertificateComparer removes duplicates, so the same issuer found in several stores
            // is counted once.
            var collection = new OrderedSet<X509Certificate2>(new CertificateComparer());
            // Phases run in order and stop at the first one yielding any checked issuer, so later
            // sources are consulted only when earlier ones give nothing.
            foreach (var phase in Enumerable.Range(1, 4))
            {
                try
                {
                    // Starts empty so phases that are disabled add nothing.
                    var certification = Enumerable.Empty<X509Certificate2>();
                    switch (phase)
                    {
                        case 1:
                            certification = base.TryGetIssuerCertificates(cert);
                            break;
                        case 2:
                            if (EnableCache && Cache != null && !Options.NoCache)
                            {
                                // in-memory certificate lookup
                                certification = LookupCache(issuername);
                            }
                            break;
                        case 3:
                            if (!Options.IgnoreCertStore && !IgnoreCertStore)
                            {
                                certification = LookupKeyStore(issuername);
                            }
                            break;
                        case 4:
                            // A null Trust makes this null; passing null on to
                            // CheckIssuerCertificates and AddRange then fails and the catch turns
                            // it into a warning for this phase.
                            certification = Trust?.TryGetRootCertificate(issuername);
                            break;
                        default:
                            break;
                    }

                    // check the issuer certificates
                    certification = CheckIssuerCertificates(cert, certification);

                    collection.AddRange(certification);
                    // Checked after filtering, so candidates rejected by CheckIssuerCertificates
                    // do not stop the search.
                    if (collection.Any())
                    {
                        Trace(Verbose, LogSeverity.Debug,
                            $"M4993-04: issuer {TruncateNameForTrace(issuername.Name).Quote()} found " +
                            $"{collection.Count().ToString()} certificate(s) in step " +
                            $"{phase.ToString()}.",
                            new X509Certificate2Collection(collection.ToArray()).ToDebugString());
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A failing source is logged and skipped so the remaining phases still run.
                    Warning(Verbose, $"W5003-08: certificate issuer lookup failed in step {phase}:", e);
                }
            }
            // An empty result is returned, not null, leaving the decision to the base chain
            // builder.
            if (!collection.Any())
            {
                Warning(Verbose, $"W5003-09: issuer certificate {TruncateNameForTrace(issuername.Name).Quote()} not found.");
            }

            // resolved
            return collection;
        }

        /// <summary>
        /// Internal helper to select from the certificate cache
        /// the certificates whose subject matches the <paramref name="issuername"/>.
        /// </summary>
        /// <param name="issuername"></param>
        /// <returns></returns>
        private IEnumerable<X509Certificate2> LookupCache(
            X500DistinguishedName issuername)
        {
            return Cache.LookupBySubjectName(issuername);
        }


        /// <summary>
        /// Internal helper to select from the list of 
        /// key stores the matching certificates that
        /// match the <paramref name="issuername"/>.
        /// </summary>
        /// <param name="issuername"></param>
        /// <returns></returns>
        private IEnumerable<X509Certificate2> LookupKeyStore(
            X500DistinguishedName issuername)
        {
            // Matches from every store are merged without duplicates, in store search order.
            var col = new OrderedSet<X509Certificate2>(new CertificateComparer());

            foreach (var location in StoreLocations)
            {
                foreach (var namevalue in StoreNames)
                {
                    // The local machine personal store is skipped on Unix, where .NET Core cannot
                    // open it.
                    if (namevalue == StoreName.My &&
                        location == StoreLocation.LocalMachine &&
                        OperatingSystemDetector.IsUnix)
                    {
                        continue;
                    }
                    
                    IEnumerable<X509Certificate2> result;
                    using (var store = new X509Store(namevalue,location))
                    {
                        store.Open(OpenFlags.ReadOnly);
                        // The filter is materialized before the store is disposed only partly: it
                        // runs lazily from Any and AddRange after disposal, relying on the
                        // certificate collection staying readable.
                        result = store.Certificates.Cast<X509Certificate2>()
                            .Where(c => AreNamesEqual(c.SubjectName, issuername));
                    }
                    if (result.Any())
                    {
                        Trace(Verbose, LogSeverity.Debug,
                            $"M4993-03: issuer {TruncateNameForTrace(issuername.Name).Quote()} found " +
                            $"{result.Count().ToString()} certificate(s) in key-store ({namevalue.ToString()}, {location.ToString()}):",
                            result.ToDebugString());
                        col.AddRange(result);
                    }
                    else
                    {
                        // With a constant false condition this trace never emits.
                        Trace(false, LogSeverity.Verbose,
                            $"W5003-11: issuer {TruncateNameForTrace(issuername.Name).Quote()} not found in key-store " +
                            $"({namevalue.ToString()}, {location.ToString()}).");
                    }
                }
            }
            return col;
        }

        /// <summary>
        /// The <see cref="GetChainPolicy"/> method return an adjusted
        /// <see cref="X509ChainPolicy"/> that is used during construction of
        /// every X509 chain.
        /// </summary>
        protected override X509ChainPolicy GetChainPolicy()
        {
            var policy = base.GetChainPolicy();

            // ASSUMPTION:
            // we assume that only certificate trust validation errors may
            // result from the chain validation process
            policy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

            return policy;
        }

        /// <summary>
        /// The C-tor of type <see cref="PfxChainValidator"/> initializes
        /// a new instance.
        /// </summary>
        /// <param name="trustmanager"></param>
        /// <param name="certcol"></param>
        public PfxChainValidator(
            ICertificateTrustManager trustmanager,
            X509Certificate2Collection certcol)
            : base(certcol.Cast<X509Certificate2>().ToArray())
        {
            Trust = trustmanager;
            // The cache follows the trust manager, so phase 2 is skipped when the manager has no
            // cache.
            Cache = Trust?.Cache;
            EnableCache = true;
        }

        public PfxChainValidator(
            ICertificateTrustManager trustmanager,
            X509Certificate2[] certcol)
            : base(certcol)
        {
            Trust = trustmanager;
            Cache = Trust?.Cache;
            EnableCache = true;
        }

        /// <summary>
        /// The UNSECURE C-tor of type <see cref="PfxChainValidator"/> initializes
        /// a new instance (using unpatched machine trust).
        /// </summary>
        /// <param name="certcol"></param>
        public PfxChainValidator(
            X509Certificate2Collection certcol)
            : base(certcol.Cast<X509Certificate2>().ToArray())

        {
            // Cache and EnableCache stay unset here, so phase 2 never runs for validators built
            // this way.
            Trust = PfxRootCertificates.Instance;
        }

        /// <summary>
        /// The C-tor of type <see cref="PfxChainValidator"/> initializes
        /// a new instance.
        /// </summary>
        /// <param name="argcerts"></param>
        public PfxChainValidator(params X509Certificate2[] argcerts)
            : base(argcerts)
        {
            // EnableCache is left false, so the cache taken from the trust manager is not
            // consulted during issuer lookup.
            Trust = PfxRootCertificates.Instance;
            Cache = Trust?.Cache;
        }
    }
}
