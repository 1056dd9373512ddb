/*
 * Finds and trusts a repository's own manifest. SearchRepositoryManifest reads the repository
 * session status and checks its owner and certificate in CheckRepositoryStatus. It then searches
 * the repository anchors for manifests of the repository content type. Each found header goes
 * through ValidateManifestHeader, which loads the manifest from the cache and, for non-distributed
 * repositories, validates every signature concurrently through ValidateSignature. The first header
 * that passes is registered with the trust collection and returned. Check raises exceptions that
 * the per-header and per-signature methods catch and turn into a rejection, so a bad header only
 * moves the search on.
 */
using DORLERIA.Publications.Abstract;
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Exceptions;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using ISecurityContext = global::Security.Context.ISecurityContext;

namespace DORLERIA.Manifest
{
    public class DORLERIARepositoryManifestResolver : StatefulObject
    {
        /// <summary>
        /// Carries the repository, its session status and the certificate owner, so every header
        /// and signature check sees the same values.
        /// </summary>
        private class ValidationContext
        {
            public IRepositoryLocator Repository;
            public RepositorySessionStatus SessionStatus;
            public ISecurityContext Owner;
        }

        /// <summary>
        /// Built on first use; in this class that is only when a signature still needs validating.
        /// </summary>
        private readonly Lazy<ICertificateResolver> _certificateresolver;

        protected IManifestCache Cache => Collections.ManifestCache;
        protected ICertificateResolver CertificateResolver => _certificateresolver.Value;
        protected ICertificateManager Certificates => Collections.Certificates;
        protected ICollectionManager Collections { get; }

        public DORLERIARepositoryManifestResolver(ICollectionManager collections)
        {
            Collections = collections ?? throw new ArgumentNullException(nameof(collections));
            _certificateresolver = new Lazy<ICertificateResolver>(() => new DORLERIACertificateResolver(Collections));
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryManifestResolver));

        /// <summary>
        /// Logs only when tracing is on but always throws; callers rely on the exception to abandon
        /// the current header or signature.
        /// </summary>
        private void Check(bool condition, string message)
        {
            if (!condition)
            {
                Warning(Verbose, $"[{this,-30}] #####: CHECK FAILED: {message}");
                throw new ApplicationException(message);
            }
        }
        /* 
         * This operation calls into the repository to find a manifest with a null RepoLocation header.
         * We validate the trust on the manifest.
         */
        #region SearchRepositoryManifest
        public async Task<IManifestEntry> SearchRepositoryManifest(IRepositoryLocator repository, ISecurityContext security)
        {
            IManifestEntry mentry = null;

            var rss = await repository.GetStatus(security);

            // A status that carries an error stops the search before any owner or manifest checks.
            if (null != rss.Error)
            {
                throw rss.Error.PreserveStackTrace();
            }

            var owner = CheckRepositoryStatus(repository, rss);
            var anchors = PublicationOperations.GetRepositoryAnchors(repository, rss.StorageKey).ToArray();

            var search = new SearchTask(repository, security);

            search.WithContentType("x-application/pub-4504-17-repository");
            search.WithAnchors(anchors);

            var psr = await search.Start();

            if (psr.Manifests.Any())
            {
                var vc = new ValidationContext();

                vc.Repository = repository;
                vc.SessionStatus = rss;
                vc.Owner = owner;

                Trace(Verbose, $"M4515-17: repository manifest resolver found {psr.Manifests.Length} record(s) ...", psr.ToDebugString(), Log.GetStackTrace());

                // Headers are tried in the order the search returned them; a rejected header
                // leaves mentry null so the loop continues, and the first valid one ends it.
                foreach (var ph in psr.Manifests)
                {
                    if (null != (mentry = await ValidateManifestHeader(vc, ph)))
                        break;
                }

                if (null == mentry)
                {
                    Warning(true, $"W4515-18: repository {repository.Location.Quote()} manifest was not found.");
                }
            }
            else
            {
                Warning(Verbose, $"W4515-19: repository {repository.Location.Quote()} manifest unavailable.");
            }

            // Only a validated manifest is registered; when none passes, null is returned and
            // nothing is registered.
            if (null != mentry)
            {
                Collections.Trust.Register(mentry);
            }

            return mentry;
        }

        /// <summary>
        /// Collects every problem before throwing, so one AggregateException reports, for example,
        /// a missing owner and a missing certificate together. The owner is loaded from the status
        /// certificate; it stays null only when the certificate is missing, and that case always
        /// ends in the exception.
        /// </summary>
        private ISecurityContext CheckRepositoryStatus(IRepositoryLocator repository, RepositorySessionStatus rss)
        {
            ISecurityContext owner = null;
            var warnings = new List<Exception>();

            if (null == rss.Owner)
            {
                warnings.Add(new RepositoryConfigurationException($"E4509-10: repository owner required."));
            }

            if (null == rss.Certificate)
            {
                warnings.Add(new RepositoryConfigurationException($"E4509-11: repository certificate required."));
            }
            else
            {
                using (var ms = new MemoryStream(rss.Certificate))
                {
                    owner = Certificates.LoadCertificate(ms);
                }

                // For distributed repositories the declared owner is not compared with the
                // certificate's user name; only a restraint message is logged.
                if (rss.IsDistributed)
                {
                    Trace(true, LogSeverity.Restraint, $"R5243-10: repository owner {rss.Owner.Quote()} was NOT validated.");
                }
                else
                {
                    if (rss.Owner != owner.UserName)
                    {
                        warnings.Add(new RepositoryConfigurationException($"E4509-12: repository owner mismatch, expected {rss.Owner.Quote()} found {owner.UserName.Quote()}."));
                    }
                }

                owner.SetAttribute("original-repository", repository);
            }

            if (0 < warnings.Count)
            {
                throw new AggregateException($"E4735-17: repository {repository.Location.Quote()} status validation failed.", warnings);
            }

            return owner;
        }

        private async Task<IManifestEntry> ValidateManifestHeader(ValidationContext vc, PublicationManifestHeader ph)
        {
            var rss = vc.SessionStatus;
            IManifestEntry result = null;
            IPublicationManifest manifest = null;
            ISecurityContext ownersc = vc.Owner;
            // The cache path is "~" followed by the base32 form of the header's content key.
            var spath = new[] { "~", ph.ContentKey.ToBase32() };
            var mentry = await Cache.GetEntry(spath);

            try
            {
                /* 
                    * 1. CUBE repository SHALL contain a signed manifest (repository) with a null RepoLocation header value.
                    * 2. Repository Owner name match: manifest repository Owner name must match session status (CUBE certificate)
                    * 3. Validate repository owner signature
                    */

                Check((manifest = mentry.Manifest) != null, "E4508-14: manifest unavailable.");

                var ownerqn = ValidateQualifiedName(manifest.GetPropertyText("Owner"));

                Check(ownerqn == rss.Owner, "E4508-06: CUBE repository manifest [Owner] mismatch.");

                // Non-distributed repositories must also match the certificate user and carry at
                // least one signature.
                if (false == rss.IsDistributed)
                {

                    Check(ownerqn == ownersc.UserName, "E4509-15: CUBE repository certificate mismatch.");
                    Check(0 < ph.Signatures.Count, "E4509-16: signature required.");

                    // Signatures are validated concurrently. Together, the two checks below
                    // require every signature to be valid: results [true, true, false] fail on
                    // E4509-18, while an all-true set passes.
                    var ss = await Task.WhenAll(ph.Signatures.Select(s => ValidateSignature(vc, ph, s)));

                    Check(ss.Any(s => s), "E4509-17: at least one valid signature required.");
                    Check(!ss.Any(s => !s), "E4509-18: invalid signature was not accepted.");
                }
                else
                {
                    Trace(true, LogSeverity.Restraint, $"R5243-11: TODO: check repository certificate {ownersc.UserName.Quote()}.", ph.ToDebugString(), ownersc.ToDebugString());
                }

                result = mentry;
            }
            catch (Exception x)
            {
                Warning(true, $"W4509-13: repository manifest search-result validation error: {x.Message}", x, manifest?.ToDebugString());
            }

            return result;
        }

        private string ValidateQualifiedName(string argument)
        {
            Check(!string.IsNullOrWhiteSpace(argument), "E4509-14: qualified username required.");
            return argument;
        }

        /// <summary>
        /// Returns true only when the signer is the repository owner and the signature is either
        /// already marked Valid or, if Unvalidated, is confirmed by the repository's publication
        /// service using the default security actor. Any other disposition, or any exception, gives
        /// false.
        /// </summary>
        private async Task<bool> ValidateSignature(ValidationContext vc, PublicationManifestHeader ph, PublicationSignature signature)
        {
            bool result = false;

            try
            {
                Check(signature.UserName == vc.Owner.UserName, "E4510-36: owner mismatch.");

                if (signature.Disposition == SignatureDisposition.Unvalidated)
                {
                    var actor = Collections.DefaultSecurity;

                    vc.Repository.GetRepositoryService(out IPublicationService ps, actor); // (M4510-27)

                    result = await ps.ValidateSignature(signature, CertificateResolver);
                }
                else
                {
                    result = (SignatureDisposition.Valid == signature.Disposition);
                }
            }
            catch (Exception x)
            {
                Warning(true, $"W4510-35: repository manifest signature validation error:", x);
            }

            return result;
        }
        #endregion
    }
}
