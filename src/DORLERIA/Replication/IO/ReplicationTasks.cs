/*
 * Runs three asynchronous replication jobs against a repository, all taking their collection,
 * repository and security from the shared replicator context. The attach job writes a publication
 * that is anchored on the collection key and readable by the collection URI. The bind job sets up
 * the collection protection key, first from group membership and otherwise from collection
 * security, then builds a manifest and a writable flag. The pull job reads change-set publications
 * on that same anchor after a timestamp, page by page, and drops records it cannot decode. Each
 * job starts its work without awaiting it and reports any exception through SetComplete in a
 * continuation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;

using DORLERIA.Exceptions;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Replication.Abstract;
using DORLERIA.Replication.Converters;
using DORLERIA.Replication.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using DORLERIA.Streams.Data;

using Security.Interfaces;

namespace DORLERIA.Replication.IO
{
    /// <summary>
    /// Writes one publication describing the given stream replication status to the repository; its
    /// ReplicationResult is not filled in here.
    /// </summary>
    internal class ReplicationAttachTask : ReplicationTask<ReplicationResult>
    {
        /// <summary>
        /// May be null, because the constructor argument defaults to null; it is copied unchanged
        /// into the write parameters.
        /// </summary>
        protected RepositoryRetentionParameters Retention
        {
            get;
        }

        protected StreamReplicationStatus Status
        {
            get;
        }

        public ReplicationAttachTask(IReplicatorContext rc, StreamReplicationStatus status, RepositoryRetentionParameters retention = null)
            : base(rc)
        {
            this.Status = status;
            this.Retention = retention;
        }

        public override void Begin()
        {
            // Complete runs as a continuation whether Work succeeds or faults, so failures reach
            // the caller through SetComplete rather than as a thrown exception.
            this.Work().ContinueWith(this.Complete);
        }

        protected override bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(ReplicationAttachTask));

        private async Task Work()
        {
            // Starts null; GetProtection can fill it through ref, and the factory then receives
            // the protection together with its key identifier.
            string keyid = null;

            this.Repository.GetRepositoryService(out IPublicationService publisher, base.Security);
            ISecurityProtocolProtection protection = this.GetProtection(ref keyid);
            var factory = new PublicationFactory(protection, keyid);
            var parameters = factory.GetPublicationWriteParameters(this.Status);
            // A single anchor, the collection key, is set here; the pull task reads with that same
            // key as its AnchorKey, which is how it finds these publications.
            parameters.Anchors = new byte[][] { this.RC.CollectionKey }.ToList();
            parameters.Readers = new List<string>();

            // The collection URI is always the first reader; a public collection gets "public" as
            // a second entry.
            parameters.Readers.Add(this.RC.CollectionURI);
            parameters.Retention = this.Retention;

            if (this.RC.IsPublic)
            {
                parameters.Readers.Add("public");
            }

            var result = await publisher.Write(parameters, null);

            // Reached only if Write returns; if Write throws, nothing is traced and the exception
            // goes to Complete.
            base.Trace(Verbose, LogSeverity.Information, $"M4371-09: collection {this.RC.CollectionURI.Quote()} attachment {this.Repository.Location.Quote()} submitted:", new object[]
            {
                new { User = this.Security?.UserName, Collection = this.RC.CollectionURI, Result = result }.ToDebugString(),
                parameters.ToDebugString(),
                result.ToDebugString(),
            });
        }

        private void Complete(Task t)
        {
            // t.Exception is null on success, so the same call marks both success and failure.
            this.SetComplete(t.Exception);
        }
    }

    /// <summary>
    /// ReplicationBindTask
    /// </summary>
    internal class ReplicationBindTask : ReplicationTask<ReplicationBindResult>
    {
        /// <summary>
        /// Only passed to AcquireCollectionSecurity, so it matters only on the fallback path
        /// without group membership.
        /// </summary>
        public bool AllowCreate { get; private set; }

        public ReplicationBindTask(IReplicatorContext context) : base(context) 
        {
        }

        /// <summary>
        /// Returns this so it can be chained after the constructor.
        /// </summary>
        public ReplicationBindTask WithAllowCreate(bool allow)
        {
            this.AllowCreate = allow;
            return this;
        }

        protected override void OnStart()
        {
            this.Work().ContinueWith(this.Complete);
        }

        /// <summary>
        /// Order: start the monitor query, try group membership, fall back to collection security,
        /// require a protection key, build the manifest, and only then await the monitor.
        /// </summary>
        private async Task<ReplicationBindResult> Work()
        {
            var result = new ReplicationBindResult();
            var monitor = RC.WSBUS?.TryGetService<IRepositoryMonitor>();

            /// NOTE: The monitor task is obtained first, to start any latent access control operations.

            var mtask = monitor?.GetMonitorStatus(this.Repository, this.Security) ?? Task.Factory.StartNew(() => new RepositoryMonitorStatus { Session = new RepositorySessionStatus { GeneralAccess = "owner" } });
            // Runs while the monitor task is still in progress.
            var gmstatus = await this.TryAcquireGroupMember();

            // The comparison with true also covers a null status, which sends the job to the
            // collection-security fallback.
            if (gmstatus?.IsAvailable == true)
            {
                // The protection keys are registered before the certificate registration is
                // awaited.
                this.RC.RegisterCPK(gmstatus.ProtectionKeys);
                await this.RegisterGroupCertificate(gmstatus);
            }

            else
            {
                var colsec = await this.TryAcquireCollectionSecurity();

                if (colsec != null)
                {
                    // The ?. is redundant here, because colsec was already checked for null.
                    this.Warning(Verbose, $"M4707-19: using collection security [{ colsec?.ToString() }] ...");
                    this.RC.RegisterCPK(await colsec.GetProtectionKeys());
                }
            }

            // This check applies after either path; if no key was registered, the job throws, and
            // Complete reports the error as the bind failure.
            if (!this.RC.IsCPKAvailable)
            {
                this.Warning(true, $"E4539-15: collection {this.RC.CollectionURI.Quote()} protection key unavailable on repository {this.Repository.Location.Quote()}.", new
                {
                    Disposition = gmstatus?.Disposition,
                    User = this.RC.Security?.UserName,
                }.ToDebugString());

                throw new ProtectionKeyUnavailableException("E4539-15: collection protection key unavailable.");
            }

            var manifest = new CollectionManifestPublication();

            manifest.CollectionURI = this.RC.CollectionURI;
            manifest.WithRepositoryBinding(this.RC.Repository.Location);

            result.Manifest = manifest;

            // Awaited only after the key check, so a missing key ends the job before the monitor
            // status is read.
            var mstatus = await mtask;

            result.IsWritable = mstatus.CanWrite();

            this.Trace(Verbose, "M4398-01: replication bind result for repository " + this.Repository.Location.Quote() + ":", new
            {
                this.Repository.Location,
                this.RC.CollectionURI,
            }.ToDebugString());

            return result;
        }

        private async Task RegisterGroupCertificate(IGroupMemberStatus gmstatus)
        {
            var sresult = await GroupCertificateSupplier.RegisterGroupCertificate(this.Repository, this.RC.Security, gmstatus.EncodedGMC);

            this.Trace(Verbose, $"M4539-17: group { gmstatus.GroupURI.Quote() } certificate registered:", new
            {
                User  = gmstatus.UserName,
                Group = gmstatus.GroupURI,
                Result = sresult,
            }.ToDebugString());
        }

        private async Task<IGroupMemberStatus> TryAcquireGroupMember()
        {
            IGroupMemberStatus result = null;

            // Needs WSBUS to be an IServiceProvider that supplies IGroupSecurityFactory; otherwise
            // it logs a warning and returns null.
            if (RC.WSBUS is IServiceProvider sp && sp.TryGetService(out IGroupSecurityFactory factory))
            {
                result = await factory.GetGroupMapper(RC.CollectionURI, RC.Repository, RC.Security).GetMemberStatus();
            }

            else
            {
                this.Warning(true, $"W4539-04: group security mapper service unavailable.");
            }

            return result;
        }

        private async Task<ICollectionSecurity> TryAcquireCollectionSecurity()
        {
            ICollectionSecurity result;

            try
            {
				result = await DORLERIASecurityOperations.AcquireCollectionSecurity(this.Security, this.RC.CollectionURI, this.RC.Repository, this.AllowCreate, null, null);
            }
            
            catch (System.IO.FileNotFoundException)
            {
                result = null;
            }

            return result;
        }

        private void Complete(Task<ReplicationBindResult> t)
        {
            // The pattern match is false when t.Exception is null, so Result is assigned only on
            // success.
            if (t.Exception is Exception ex)
            {
                ex = ex.PruneToSignificant();
                this.Warning(ShowWarnings, $"W4501-05: DORLERIA replication bind {this.Repository?.Location?.Quote()} failed [{ ex.GetType().Name }]: { ex.Message }", ex);
                this.SetComplete(ex);
            }

            else
            {
                this.Result = t.Result;
                this.SetComplete(null);
            }
        }
    }

    internal class ReplicationPullTask : ReplicationTask<ReplicationResult>
    {
        /// <summary>
        /// Checked only after a page has been appended, so the total can pass it by up to one page.
        /// With pages of 30 the count goes 30, 60, 90 (still ≤ 100, so it continues), then 120 and
        /// stops.
        /// </summary>
        public int MaxCount { get; } = 100;

        protected DateTime LastATS
        {
            get;
        }

        public ReplicationPullTask(IReplicatorContext context, DateTime lastats) : base(context)
        {
            this.LastATS = lastats;
            // Created here so that Work can append pages without checking for null.
            this.Result.Publications = new List<ChangeSetPublication>();
        }

        public override void Begin()
        {
            this.Work().ContinueWith(t => this.SetComplete(t.Exception));
        }

        private async Task Work()
        {
            base.Trace(Verbose, $"M4279-01: DORLERIA replication PULL fetch after { this.LastATS.ToString("O") } ...");
            this.RC.Repository.GetRepositoryService(out IPublicationService publisher, this.RC.Security);

            // Reads forward from the timestamp on the collection key, the anchor that the attach
            // task writes, and is limited to one content type.
            var parameters = new PublicationReadParameters
            {
                AnchorKey = this.RC.CollectionKey,
                ContentType = "x-application/aonrpl-4271-07-03",
                After = this.LastATS,
                Forward = true,
            };

            // Each record's key identifier is passed by ref to GetProtection, which supplies the
            // matching protection.
            var decoder = new PublicationEncoder(k => this.GetProtection(ref k));
            var reader = publisher.Read(parameters);

            // Stops on the first empty page or when the limit is exceeded. An empty page always
            // ends the loop, but a page whose records all fail to decode does not.
            for (bool next = true; next;)
            {
                var records = await reader.ReadNext();

                // TryDecode returns null on failure; OfType drops those nulls together with any
                // records of another type, so only decoded change sets count toward MaxCount.
                var publications = records
                                  .Select(pr => this.TryDecode(decoder, pr))
                                  .OfType<ChangeSetPublication>()
                                  .ToList();

                this.Result.Publications.AddRange(publications);

                next = records.Length > 0 && this.Result.Publications.Count <= this.MaxCount;
            }

            base.Trace(Verbose, $"M4372-01: DORLERIA replication PULL received { this.Result.Publications.Count } record(s).");
        }

        private ChangeSetPublication TryDecode(PublicationEncoder decoder, PublicationRecord pr)
        {
            ChangeSetPublication result;

            try
            {
                result = decoder.Decode<ChangeSetPublication>(pr);
            }

            catch (Exception ex)
            {
                this.Warning(true, $"W4707-20: publication record { pr.ContentKey.To20String() } decoding error:", ex);
                result = null;
            }

            return result;
        }
    }
}
