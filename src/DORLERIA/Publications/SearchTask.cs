/*
 * Searches publications in every configured repository for every anchor. Work builds one set of
 * read parameters per anchor, all sharing the same content type, time window and direction. It
 * crosses every repository with every parameter set to form search items, and reads the first
 * batch from each item concurrently. The batches are concatenated into the result, then mapped
 * through PublicationCache to manifest headers, newest first. Begin chains Work into SetComplete,
 * so failures are reported through the task's exception.
 */
using DORLERIA.Extensions;
using DORLERIA.Publications.Abstract;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using Common;
using Common.Collections;
using Common.Logging;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Publications
{
    public class SearchTask : PublisherTask<PublicationSearchResult>
    {
        /// <summary>
        /// Building a SearchItem calls Read right away, so the reader for each repository and
        /// parameter pair is opened while Work assembles the items.
        /// </summary>
        private class SearchItem 
        {
            public string Location { get; }
            public IPublicationEnumerator Reader { get; }
            public SearchItem(IPublicationService r, PublicationReadParameters p)
            {
                this.Location = r.Location;
                this.Reader = r.Read(p, null);
            }
        }
        /// <summary> References all publications that were observed after the given instant in time.</summary>
        /// <remarks>Used if the anchor is relative</remarks>
        public DateTime? After { get; set; }
        /// <summary> References all publications that were observed before the given instant in time.</summary>
        public DateTime? Before { get; set; }
        public string ContentType { get; set; }
        /// <summary> Publications are enumerated backwards by default, forward is the oppsite direction. </summary>
        public bool Forward { get; set; }

        protected IRepositoryAccessContext RAC { get; }

        public SearchTask(IRepositoryAccessContext rac) : base(rac.Security) 
        {
            RAC = rac ?? throw new ArgumentNullException(nameof(rac));
        }
        /// <summary>
        /// rac?.Security lets a null rac pass the base call, so the ArgumentNullException below is
        /// the one that is thrown.
        /// </summary>
        public SearchTask(IRepositoryLocator repository, IRepositoryAccessContext rac) : base(rac?.Security, repository) 
        {
            RAC = rac ?? throw new ArgumentNullException(nameof(rac));
        }
        /// <summary>
        /// A plain security context is wrapped in a SimpleRepositoryAccessContext.
        /// </summary>
        public SearchTask(IRepositoryLocator repository, ISecurityContext security) :
            this(repository, new SimpleRepositoryAccessContext(security))
        { 
        }

        /// <summary>
        /// Verbose tracing is on when the base class asks for it or when class tracing is enabled
        /// for SearchTask.
        /// </summary>
        override protected bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(SearchTask));

        public SearchTask WithAnchor(byte[] anchor) 
        {
            this.AddAnchor(anchor);
            return this;
        }
        public SearchTask WithAnchors(IEnumerable<byte[]> anchors)
        {
            this.AddAnchors(anchors);
            return this;
        }
        public SearchTask WithContentType(string contenttype)
        {
            this.ContentType = contenttype;
            return this;
        }
        public SearchTask WithRepositories(IEnumerable<IRepositoryLocator> repositories)
        {
            if (repositories != null)
                foreach (var l in repositories)
                    this.AddRepository(l);
            return this;
        }
        public SearchTask WithTimeParameters(DateTime? after = null, DateTime? before = null)
        {
            this.After = after;
            this.Before = before;
            return this;
        }
        public SearchTask WithDirection(bool forward)
        {
            this.Forward = forward;
            return this;
        }

        public override void Begin()
        {
            try
            {
                // Exceptions thrown inside Work, including the missing-repository error, end up in
                // the returned task and reach SetComplete through Complete.
                this.Work().ContinueWith(Complete);
            }
            catch (Exception ex)
            {
                this.SetComplete(ex);
            }
        }

        private async Task Work()
        {
            // One parameter set is made per anchor; with no anchors there are no search items, and
            // Publications ends up empty.
            var parameters = Anchors
                .Select(a => new PublicationReadParameters
                {
                    AnchorKey = a,
                    ContentType = ContentType,
                    After = After,
                    Before = Before,
                    Forward = Forward,
                })
                .ToArray();
            var repositories = Repositories.Select(e => e.GetRepositoryService<IPublicationService>(Security)).ToArray();

            // A search needs at least one repository; Repositories is empty when neither the
            // constructor nor WithRepositories supplied one.
            if (!repositories.Any())
            {
                throw new ArgumentException("E4523-14: search repository required.");
            }

            // Every repository is paired with every parameter set; for example, 2 repositories and
            // 3 anchors give 6 search items.
            var searchitems = repositories
                .SelectMany(r => parameters.Select(p => new SearchItem(r, p)))
                .ToArray();

            this.Trace(false, "U4398-08: searching " + searchitems.Length + " items in " + repositories.Length + " repositories:", 
                searchitems.ToDebugString());

            // All items are read concurrently, and WhenAll rethrows if any read fails, so a
            // failure in one repository fails the whole search.
            var tasks = searchitems.Select(WorkOnItem).ToArray();
            await Task.WhenAll(tasks);
            
            // collect results, munge in case we have multiple repositories
            Result.Publications = tasks
                .SelectMany(t => t.Result.Publications)
                .ToArray();

            // Trace messages for searched items and found publications are written only when
            // Verbose is true.
            this.Trace(Verbose, "U4398-09: found " + Result.Publications?.Length + " publications:", 
                searchitems.ToDebugString(), Result.Publications.ToDebugString());

            Result.Manifests = 
                GetManifests(Result.Publications);
        }
        private void Complete(Task t)
        {
            SetComplete(t.Exception);
        }
        private async Task<PublicationSearchResult> WorkOnItem(SearchItem item)
        {
            var result = new PublicationSearchResult();
            // Each item makes a single ReadNext(0) call and tags its result with the repository
            // location.
            result.Publications = await item.Reader.ReadNext(0);
            result.Location = item.Location;
            return result;
        }
        private PublicationManifestHeader[] GetManifests(PublicationRecord[] publications)
        {
            // Distinct removes equal cache entries before their headers are taken, and the headers
            // are sorted by PublicationTime, newest first.
            return publications
                .Select(p => PublicationCache.Lookup(p))
                .Distinct()
                .Select(e => e.Header)
                .OrderByDescending(h => h.PublicationTime)
                .ToArray();
        }
    }
}
