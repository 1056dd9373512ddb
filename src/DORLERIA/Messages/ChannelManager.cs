/*
 * Builds ChannelParameters from one of three sources. The first is a stored channel binding
 * resolved through a certificate manager. The second is an explicit security context with one
 * repository. The third is a user name resolved asynchronously through a certificate resolver.
 * Each overload fills in the security context, the queue identifier and a list of repository
 * locators. Only the resolver overload sets AnchorKind and merges repository URIs from both the
 * user's security context and their manifest. Repository URIs become locators through
 * RepositoryManager.Lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Collections;
using DORLERIA.Collections;
using DORLERIA.Manifest;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using Security;
using Security.Context;

namespace DORLERIA.Messages
{
    public static class ChannelManager
    {

        /// <summary>
        /// Returns a <see cref="ChannelParameters"/> instance that uses the security context of the owner.
        /// </summary>
        public static ChannelParameters GetChannelParameters(MessageChannelBinding binding,
                                                             ICertificateManager certmgr)
        {
            ChannelParameters cp = new ChannelParameters();
            // The security context comes from the binding's owner, not from the caller.
            cp.Security = certmgr.LookupContext(binding.OwnerName);
            cp.QueueIdentifier = binding.QueueIdentifier;

            var repids = binding.Repositories;

            // When the binding has no repository list, Repositories keeps whatever default
            // ChannelParameters gives it.
            if( null != repids)
            {
                cp.Repositories = repids.Select(r => RepositoryManager.Lookup(r)).ToList();
            }

            return cp;
        }

        public static ChannelParameters GetChannelParameters(global::Security.Context.ISecurityContext security,
                                                             IRepositoryLocator repository,
                                                             string qid = null)
        {
            // Both arguments are required; qid may stay null.
            security = security ?? throw new ArgumentNullException(nameof(security));
            repository = repository ?? throw new ArgumentNullException(nameof(repository));

            ChannelParameters cp = new ChannelParameters();
            cp.Security = security;
            cp.QueueIdentifier = qid;
            cp.Repositories = new List<IRepositoryLocator>();
            cp.Repositories.Add(repository);

            return cp;
        }

        public static async Task<ChannelParameters> GetChannelParameters(string username,
                                                                         ICertificateResolver resolver,
                                                                         string qid = null) 
        {

            resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            username = username ?? throw new ArgumentNullException(nameof(username));

            CertificateLookupResult lresult = await resolver.Lookup(username);
            ISecurityContext security = lresult.Security;

            if (null != security)
            {
                // The ordered set keeps first-seen order and drops duplicates. A URI listed by
                // both the security context and the manifest yields one locator, and the context's
                // URIs come first.
                OrderedSet<string> repouris = new OrderedSet<string>();

                repouris.AddRange(security.GetRepositoryURIs());

                // The manifest entry is optional; without it only the context's URIs are used.
                var manifest = lresult.GetManifestEntry()?.Manifest;

                if( null != manifest)
                {
                    repouris.AddRange(manifest.Repositories);
                }

                ChannelParameters rc = new ChannelParameters();

                rc.AnchorKind = "notification";
                rc.Security = lresult.Security;
                rc.QueueIdentifier = qid;
                rc.Repositories = repouris.Select(r => RepositoryManager.Lookup(r)).ToList();

                return rc;

            }
            else
            {
                // A failed lookup becomes an exception with the resolver's error as its inner
                // exception, so callers never get parameters without a security context.
                throw new ApplicationException($"E5000-08: user {username.Quote()} was not resolved.", lresult.Error);
            }

        }

    }
}
