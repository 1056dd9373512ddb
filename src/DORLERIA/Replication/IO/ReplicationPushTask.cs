/*
 * Pushes a fixed snapshot of stream statuses to the context's repository and then attaches the
 * change-set streams. Work expands the statuses' locators into stream keys, keeps those that the
 * repository's Head call returns, and uploads them in parallel. It checks the upload outcomes
 * before attaching each stream of content class 1 in turn. All upload and attach tasks share one
 * retention policy named after the collection key, and the result records the repository, the
 * latest replication timestamp and the counts.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Replication.Abstract;
using DORLERIA.Replication.Data;
using DORLERIA.Streams;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;
using Common;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Common.DigestFormatter;
using static Common.StringExtensions;
namespace DORLERIA.Replication.IO
{
    /// <summary>replication task: upload streams to the repository and attach changes</summary> 
    internal class ReplicationPushTask : ReplicationTask<ReplicationResult>
    {
        public ReplicationPushTask(IReplicatorContext rc, IEnumerable<StreamReplicationStatus> si) : base(rc)
        {
            Streams = si.ToArray();
            // Lazy, so the maximum is only computed on demand; Max throws on an empty array, and
            // OnStart completes empty tasks before Work reads it.
            this._lastrts = new Lazy<DateTime>(() => Streams.Select(s => s.ReplicationTimestamp).Max());
            this._retention = new Lazy<RepositoryRetentionParameters>(ValidateRetention);
        }
        public DateTime LastRTS => _lastrts.Value;
        protected RepositoryRetentionParameters Retention => _retention.Value;
        protected StreamReplicationStatus[] Streams { get ; }
        private bool ShowSummary => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicationSummaryTraceFlag)) || this.Verbose;
        readonly Lazy<DateTime> _lastrts;
        readonly Lazy<RepositoryRetentionParameters> _retention;

        private RepositoryRetentionParameters ValidateRetention()
        {
            var r = new RepositoryRetentionParameters();
            // The policy name is the collection key in Base32; Lazy makes every upload and attach
            // task share this one instance.
            r.PolicyName = RC.CollectionKey.ToBase32();
            return r;
        }

        protected override void OnStart()
        {
            // With no streams the task completes at once, without touching the repository.
            if (Streams.Length == 0)
            {
                this.SetComplete(null);
            }
            else
            {
                Work().ContinueWith(t => SetComplete(t.Exception));
            }
        }
        RepositoryStreamUploadTask CreateUploadTask(byte [] streamkey)
        {
            return new RepositoryStreamUploadTask(Repository, streamkey, Security, true, Retention);
        }
        ReplicationAttachTask CreateAttachTask(StreamReplicationStatus ars)
        {
            return new ReplicationAttachTask(RC, ars, Retention);
        }
        private void AssessUploadResult(RepositoryUploadResult[] upresult)
        {
            this.Result.UploadResults = upresult.ToList();
            var missing = upresult.Count(r => false == r.Success);
            if (0 < missing)
            {
                // Failures whose content was found in the LSR are fatal, and the aggregate carries
                // the Error of every result that has one. Failures only missing from the LSR are
                // downgraded to a warning: for example, 2 failures out of 5, neither found, logs 2
                // of 5 and keeps both in UploadsMissingLSR.
                if(0 < upresult.Count(r=>false == r.Success && r.FoundInLSR))
                {
                    throw new AggregateException(
                        "E5015-12: replication upload unsuccessful:",
                        upresult.Select (r=>r.Error).OfType <Exception>());
                }
                this.Warning(true,
                    $"Q5015-09: content from {missing} of {upresult.Length} stream(s) missing in LSR."
                );
                this.Result.UploadsMissingLSR = upresult.Where(r => false == r.Success).ToList();
            }
            else
            {
                this.Trace(Verbose, $"M4296-12: upload completed {upresult.Length} stream(s) up to {LastRTS.ToString("O")}.");
            }
        }

        private async Task Work()
        {
            Task<RepositoryUploadResult>[] uploads = null;

            this.Result.RepositoryURI = Repository.Location;

            Repository.GetRepositoryService<IStreamRepositoryAsync>(out var repository, this.Security);

            var keyset = LocatorEnumerator.ExpandLocators(this.Streams);

            this.Trace(this.Verbose, $"M4296-12: expanding {Streams.Length} locator(s) found {keyset.StreamKeys.Count} stream-key(s) ...", $"{Streams.Select(s=>s.ContentKey.ToHex()).ToSeparatorList("\n")}", $"{keyset.StreamKeys.Select (k=>DigestFormatter.To20String(k)+ " " + k.ToHex() ).ToSeparatorList("\n")}");

            // Only the keys Head returns are uploaded; an empty answer is taken to mean the
            // destination is up to date.
            keyset.StreamKeys = (await repository.Head(keyset.StreamKeys)).ToList();

            if (0 < keyset.StreamKeys.Count)
            {
                this.Trace(this.ShowSummary, $"M4930-10: uploading {keyset.StreamKeys.Count} stream(s) ...", $"{keyset.StreamKeys.Select (s=>DigestFormatter.To20String(s)).ToSeparatorList("\n")}");

                // Start launches every upload at once; WhenAll waits for all of them and returns
                // the results in key order.
                uploads = keyset.StreamKeys.Select(s => CreateUploadTask(s).Start()).ToArray();

                this.Trace(Verbose, $"M4296-12: waiting for {uploads.Length} upload task(s) ...");

                RepositoryUploadResult[] upresult = await Task.WhenAll(uploads);

                AssessUploadResult(upresult);
            }
            else
            {
                this.Trace(this.Verbose, "M4296-12: destination is up-to-date.");
            }

            // Only streams with content class 1 are attached, one at a time and in array order,
            // each awaited before the next.
            var tobeattached = Streams.Where(s => 1 == s.ContentClass).ToArray();

            if (0 < tobeattached.Length)
            {
                this.Trace(ShowSummary, $"M4336-31: publish {tobeattached.Length} change(s) ...", $"{tobeattached.Select(s => s.Locator.ToDebugString()).ToSeparatorList()}");

                foreach (var ars in tobeattached)
                {
                    await this.CreateAttachTask(ars).Start();
                }
            }

            this.Result.LastRTS = LastRTS;
            this.Result.NumberOfAttachments = tobeattached.Length;
            // Counts the uploads actually started, so it is zero when Head returned no keys.
            this.Result.NumberOfStreams = (uploads?.Length ?? 0);
        }
    }
}
