/*
 * Sends a detach write for each queued publication and completes without throwing, folding every
 * failure into one warning. WithPublications queues results; Work splits them into buckets through
 * PublicationResultExpander and writes one detach per bucket, in turn, to that bucket's
 * repository. It collects both thrown exceptions and bindings the repositories report as Failed.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Publications.Abstract;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security; 
using Common;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Repositories.Data;

namespace DORLERIA.Publications
{
    /// <summary>
    /// Sends DETACH operation(s) for the given publications to the repositories they are bound to.
    /// Errors are collected and reported as a warning.
    /// </summary>
    public class DetachTask : PublisherTask<PublicationResultCollection>
    {
        /// <summary>
        /// No repository is given to the base, because each bucket names its own repository URI.
        /// </summary>
        public DetachTask(ISecurityContext security) : base(security,null)
        {
            _tobedetached = new List<PublicationResult>();
        }
        /// <summary>
        /// Apply DETACH operation to publications using contentkey and values accessible from publication results.
        /// </summary>
        public DetachTask WithPublications(IEnumerable<PublicationResult> results)
        {
            // Appends, so repeated calls accumulate, and returns this for chaining.
            _tobedetached.AddRange(results);
            return this;
        }
        /// <summary>
        /// t.Exception is null when Work finishes normally; exceptions raised outside the
        /// per-bucket try, such as in GetBuckets, reach SetComplete.
        /// </summary>
        public override void Begin() { Work().ContinueWith(t=>this.SetComplete(t.Exception)); }
        private async Task Work()
        {
            List<PublicationResult> results = new List<PublicationResult>();
            List<Exception> errors = new List<Exception>();
            PublicationResultBucket[] buckets = PublicationResultExpander.GetBuckets(_tobedetached).ToArray();
            foreach (var bucket in buckets)
            {
                try
                {
                    // Buckets run one after another; a failing bucket is logged and skipped so
                    // later buckets still run.
                    results.Add(await WorkOnBucket(bucket));
                }
                catch (Exception ex)
                {
                    Warning(true,$"W4513-14: DORLERIA task DETACH error: {ex.Message}",ex);
                    errors.Add(ex);
                }
            }
            Result.Results = results;
            // A bucket can return normally yet carry failed bindings, and these become errors too,
            // using the repository's message or a default. For example, one thrown bucket plus one
            // Failed binding gives two errors in one aggregate warning.
            var failedbindings = Result.Results.SelectMany(r => r.Bindings).Where (b=>PublicationBindingDisposition.Failed == b.Disposition ) ;
            errors.AddRange(failedbindings.Select (b=>new ApplicationException(b.ErrorMessage??"E4531-19: detach binding failed.")));
            if (errors.Any())
            {
                AggregateException serror = new AggregateException($"E4513-13: DORLERIA task DETACH had errors:", errors);
                Warning(true, $"E4513-13: DORLERIA task DETACH had errors:", serror);
            }
        }
        async Task<PublicationResult> WorkOnBucket(PublicationResultBucket bucket)
        {
            PublicationWriteParameters p = new PublicationWriteParameters();
            p.Anchors = new[] { bucket.Binding.AnchorKey }.ToList();
            p.ContentType = bucket.Publication.ContentType;
            p.AttachmentIndex = bucket.Publication.Index;
            p.ContentKey = bucket.Publication.ContentKey;
            p.Action = "detach";
            var result = await GetPublicationService(bucket.Binding.RepositoryURI).Write(p,null);
            return result;
        }
        readonly List<PublicationResult> _tobedetached;
    }
}
