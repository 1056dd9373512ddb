/*
 * Publishes, reads and recalls comment postings attached to a publication. The manifest-based
 * SendPosting resolves repositories from the manifest plus any extra names, then hands off to the
 * identifier-based overload. That overload validates the actor, builds a Comment manifest that
 * references the commented publication, publishes it through DORLERIAPublisher and saves the
 * manifest when the builder allows. ReadPostings searches the repositories for manifests anchored
 * on the SHA-256 of a publication identifier, loads their cache entries and keeps only the Comment
 * ones. All operations share Collections for the default security context, the manifest cache and
 * the publication manager service.
 */
namespace DORLERIA.Shell
{
    using DORLERIA.Changes;
    using DORLERIA.Exceptions;
    using DORLERIA.Extensions;
    using DORLERIA.Interfaces;
    using DORLERIA.Manifest;
    using DORLERIA.Messages.Data;
    using DORLERIA.Publications;
    using DORLERIA.Publications.Data;
    using DORLERIA.Repositories;
    using DORLERIA.Security;
    using DORLERIA.Streams;
    using DORLERIA.Streams.Abstract;
    using Common;
    using Common.Stateful;
    using global::Security.Context;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides a DORLERIA Posting manager.
    /// </summary>
    internal class DORLERIAPostingManager : StatefulObject, IPostingManager
    {

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="collections">The collection manager.</param>
        public DORLERIAPostingManager(ICollectionManager collections)
        {
            // Collections is required at construction because every operation relies on it for the
            // default actor, the manifest cache or service lookup.
            this.Collections = collections ?? throw new ArgumentNullException(nameof(collections));
        }

        #endregion
        #region Schemas

        /// <summary>
        /// Gets the manifest collection manager.
        /// </summary>
        public ICollectionManager Collections { get; }

        #endregion
        #region IPostingManager

        /// <summary>
        /// Send posting to the DORLERIA network.
        /// </summary>
        /// <param name="manifest">The publication manifest.</param>
        /// <param name="cset">A change-set to be published by the posting.</param>
        /// <param name="actor">The agent of the change-set.</param>
        /// <param name="parameters">Posting parameters.</param>
        /// <param name="additionalrepositories">Optional additional repositories.</param>
        /// <returns>Returns the posting result.</returns>
        public async Task<PostingResult> SendPosting(IPublicationManifest manifest, ChangeSet cset, ISecurityContext actor = null, PostingParameters parameters = null, IEnumerable<String> additionalrepositories = null)
        {
            // Each repository name, from the manifest and then from the additional names, is
            // resolved through RepositoryManager.Lookup into a locator.
            RepositoryLocatorList repositories = this.GetRepositories(manifest, additionalrepositories);
            // The empty-list check here logs the offending manifest before throwing, so the
            // failure can be traced to it; the other overload checks again but without that log.
            if (!repositories.Any())
            {
                this.Warning(true, "E5106-10: posting repository required:", manifest.ToDebugString());
                throw new RepositoryRequiredException("E5106-10: posting repository required.");
            }
            // The manifest's own identifier becomes the commented-on publication, and its
            // participants become the sharing group of the new posting.
            PostingResult result = await this.SendPosting(manifest.PublicationIdentifier, repositories, cset, actor, manifest.Participants, parameters);
            return result;
        }

        /// <summary>
        /// Send a posting to the DORLERIA network.
        /// </summary>
        /// <param name="commenton">The referenced publication.</param>
        /// <param name="repositories">The explicit repositories.</param>
        /// <param name="cset">A change-set to be published by the posting.</param>
        /// <param name="actor">The agent of the change-set.</param>
        /// <param name="participants">The sharing group participants.</param>
        /// <param name="parameters">Posting parameters.</param>
        /// <returns>Returns the posting result.</returns>
        public async Task<PostingResult> SendPosting(String commenton, IEnumerable<IRepositoryLocator> repositories, ChangeSet cset, ISecurityContext actor = null,
                                                     IEnumerable<SharingParticipant> participants = null, PostingParameters parameters = null)
        {
            PostingResult result = new PostingResult();
            DateTime ts = UniqueTimeSource.GetUniqueTime();

            // Null parameters are replaced with defaults so that the reads of DisplayName and
            // ContextPublicationIdentifier below never dereference null.
            parameters = parameters ?? new PostingParameters();
            // The actor is resolved and checked before anything is built, so a missing context or
            // private key fails with ArgumentException before any publishing starts.
            actor = this.ValidateActor(actor);
            // Calling Any on a null sequence throws ArgumentNullException, so repositories must be
            // non-null as well as non-empty.
            if (!repositories.Any())
            {
                throw new RepositoryRequiredException("E5106-11: posting repository required.");
            }

            // A manifest.xml carried inside the change-set, if there is one, is parsed so that
            // selected properties can be copied onto the new manifest further down.
            IPublicationManifest givenmanifest = ReadGivenManifest(cset);

            List<PublicationReference> references = new List<PublicationReference>();
            references.Add(new PublicationReference() { PublicationIdentifier = commenton, Relation = "CommentOn" });
            // A CommentOn reference is always added. CommentContext is added only when a context
            // identifier is set and differs, e.g. commenton "A" with context "A" gives one
            // reference, while context "B" gives two.
            String refpubid = parameters.ContextPublicationIdentifier;
            if (refpubid != null && refpubid != commenton)
            {
                references.Add(new PublicationReference() { PublicationIdentifier = refpubid, Relation = "CommentContext" });
            }

            DORLERIAManifestBuilder builder = new DORLERIAManifestBuilder()
                                        .WithRepositories(repositories)
                                        .WithChangeSet(cset);

            builder.Author = actor;
            builder.Kind = ManifestKind.Comment;
            builder.DisplayName = parameters.DisplayName;
            // The posting gets a fresh identifier of its own, derived from the Comment kind, so it
            // is a new publication distinct from commenton.
            builder.PublicationIdentifier = PublicationOperations.CreatePublicationIdentifier(builder.Kind);
            builder.References = references;
            builder.Sharing = new SharingGroup().WithParticipants(participants);
            // The keyword is the SHA-256 of commenton, the same hash that ReadPostings uses as its
            // search anchor for a publication identifier.
            builder.SetKeyword(commenton.ToSHA256());

            // This runs after the builder's own properties are set; only PostingPermissions is
            // copied, and only when the given manifest supplies a value.
            CopyPropertiesFromGivenManifest(builder, givenmanifest);

            this.Trace(true, LogSeverity.Verbose, "M4973-11: posting manager publish:", builder.ToDebugString());

            IPublicationManager publications;
            // The publication manager is looked up as a service on Collections and passed to the
            // publisher together with the builder and the actor.
            this.Collections.TryGetService<IPublicationManager>(out publications);
            result.PublicationResults = await DORLERIAPublisher.Publish(builder, null, null, actor,publications);
            // Saving happens only after publishing; when the builder reports the manifest cannot
            // be saved, just a warning is logged and the result is still returned.
            if (builder.CanManifestBeSaved)
            {
                this.Trace(true, "M5107-14: DORLERIA posting capture to " + builder.WorkingDirectory.Quote() + ":", builder.ManifestToCapture.ToDebugString());
                builder.Save();
            }
            else
            {
                this.Warning(true, "W5107-13: posting manifest was not saved.");
            };

            return result;
        }

        /// <summary>
        /// A null given manifest leaves the builder untouched, and null property values are skipped
        /// so the builder keeps whatever it already had.
        /// </summary>
        private void CopyPropertiesFromGivenManifest(DORLERIAManifestBuilder builder, IPublicationManifest givenmanifest)
        {
            var copyprops = new[] { "PostingPermissions" };
            if (givenmanifest != null)
            {
                foreach (String a in copyprops)
                {
                    String v = givenmanifest.GetPropertyText(a);
                    if (v != null)
                    {
                        builder.SetPropertyText(a, v);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the change-set has no manifest.xml change or its content is not stream
        /// content; the stream is disposed once the XML has been read.
        /// </summary>
        private IPublicationManifest ReadGivenManifest(ChangeSet cset)
        {
            IPublicationManifest manifest = null;
            var mchange = cset.ExtractChange("manifest.xml");
            if (mchange?.Content is IStreamContent content)
            {
                using (var stream = DORLERIAStreamFactory.OpenFile(content))
                {
                    manifest = XmlManifestFactory.Read(stream);
                }
            }

            return manifest;
        }

        /// <summary>
        /// Read postings from a posting topic.
        /// </summary>
        /// <param name="manifest">The posting manifest.</param>
        /// <param name="actor">The actor security-context.</param>
        /// <param name="additionalrepositories">Optional additional repositories.</param>
        /// <returns>Returns the rendering manifest.</returns>
        public async Task<PostingResult[]> ReadPostings(IPublicationManifest manifest, ISecurityContext actor = null, IEnumerable<String> additionalrepositories = null)
        {
            // Unlike SendPosting, an empty repository list does not throw here; the search simply
            // runs over no repositories.
            RepositoryLocatorList repositories = this.GetRepositories(manifest, additionalrepositories);
            actor = this.ValidateActor(actor);
            var rac = new SimpleRepositoryAccessContext(actor);

            // Hashing the publication identifier gives the anchor that postings about this
            // publication are searched under.
            var anchor = manifest.PublicationIdentifier.ToSHA256();
            this.Trace(this.Verbose, "M4973-03: posting search " + repositories.Count.ToString() + " repositories for " + anchor.To20String() + "  ...");

            var res = await new SearchTask(rac).WithAnchor(anchor).WithRepositories(repositories).Start();

            // Each found manifest's ContentKey is looked up in the manifest cache, and the lookups
            // run concurrently; Task.WhenAll returns the entries in the same order.
            var tasks = res.Manifests.Select(m => this.Collections.ManifestCache.GetSearchEntry(m.ContentKey));
            var mentries = await Task.WhenAll(tasks);

            // Each entry yields zero or one posting, so the two counts in the trace can differ,
            // e.g. five entries of which three are Comment manifests give three postings.
            var result = mentries.SelectMany(this.ConvertToPostingResult)
                                .ToArray();

            this.Trace(this.Verbose, "M4973-03: posting search found " + mentries.Length.ToString() + " search results corresponding to " + result.Length.ToString() + " postings ...");
            return result;
        }

        /// <summary>
        /// Recall a posting from the DORLERIA network.
        /// </summary>
        /// <param name="manifest">The posting manifest.</param>
        /// <param name="actor">The actor security-context.</param>
        /// <returns>Returns the recall result.</returns>
        public async Task<PostingResult> RecallPosting(IPublicationManifest manifest, ISecurityContext actor = null)
        {
            PostingResult result = new PostingResult();
            actor = this.ValidateActor(actor);

            var psource = new ManifestPublicationSource(manifest, actor);

            // The publications described by the manifest are queried as the actor, and every one
            // of them is then passed to Recall.
            PublicationResult[] tobedetached = await DORLERIAPublisher.Query(psource, null, null);
            result.PublicationResults = await DORLERIAPublisher.Recall(tobedetached, actor);
            return result;
        }

        #endregion
        #region Implementation

        /// <summary>
        /// Verbose is a constant false and is passed as the first argument of the trace calls in
        /// ReadPostings, while the other trace calls pass true.
        /// </summary>
        private Boolean Verbose => false;

        private ISecurityContext ValidateActor(ISecurityContext actor)
        {
            // A null actor falls back to the collection manager's default security context; both a
            // missing context and one without a private key are rejected.
            actor = actor ?? this.Collections.DefaultSecurity;
            if (actor == null)
            {
                throw new ArgumentException("E5107-02: actor security-context required.");
            }
            if (!actor.HasPrivateKey)
            {
                throw new ArgumentException("E5107-03: actor private-key access required.");
            }

            return actor;
        }

        private RepositoryLocatorList GetRepositories(IPublicationManifest manifest, IEnumerable<String> additionalrepositories = null)
        {
            RepositoryLocatorList repositories = new RepositoryLocatorList(true);

            repositories.AddRange(manifest.Repositories.Select(r => RepositoryManager.Lookup(r)));
            if (additionalrepositories != null)
            {
                repositories.AddRange(additionalrepositories.Select(r => RepositoryManager.Lookup(r)));
            }

            return repositories;
        }

        /// <summary>
        /// Converts a manifest entry to posting results.
        /// </summary>
        /// <param name="entry">The manifest entry.</param>
        /// <returns>Returns enumeration of resulting posting entries.</returns>
        private IEnumerable<PostingResult> ConvertToPostingResult(IManifestEntry entry)
        {
            // The null-conditional lookup makes an entry without a manifest fall through the
            // switch, so it yields nothing, just like any template other than Comment.
            switch (entry.Manifest?.Template)
            {
                case ManifestKind.Comment:

                    PostingResult result = new PostingResult();
                    // The posting result only carries the entry's path, turned into a rooted path,
                    // as its workspace URI.
                    result.WorkspaceURI = entry.Path.ToRootedPath();

                    yield return result;
                    break;
            }

            yield break;
        }
        #endregion
    }
}
