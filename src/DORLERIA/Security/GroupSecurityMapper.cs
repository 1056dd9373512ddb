/*
 * Manages the access-control group of one collection through publications anchored at the SHA-256
 * digest of CollectionURI, and reports the group's state. Apply runs the main path: it checks that
 * the actor is an owner participant and makes sure a quorum publication exists. It then reads the
 * existing group certificate publications and takes the actor's CPK from them, or acquires
 * collection security when the group is still empty. Finally it lets the certificate collection
 * decide, for each entry, whether to publish or conceal, and runs those operations in parallel.
 * GetStatus and GetMemberStatus read the same publications for reporting only. Repository, Actor,
 * ManifestCache and Resolver are properties the caller must set before these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Security.Cryptography;

using Common;
using Common.Logging;

using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Repositories;
using DORLERIA.Manifest;
using DORLERIA.Streams;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Exceptions;
using DORLERIA.Repositories.Data;
using DORLERIA.Security.Data;
using DORLERIA.Security.Groups;
using DORLERIA.Security.Collections;

using Security.Context;
using Security.P4536;
using Security.P4536.Data;
using Security.Interfaces;

using Serialization.BER;

using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace DORLERIA.Security
{
    /// <summary>
    /// Establishes access control group administration and otherwise manage access control group publications.
    /// </summary>
    public class GroupSecurityMapper : IGroupSecurityMapper
    {
        /// <summary>
        /// Defines the SHA-256 digest of CollectionURI.
        /// </summary>
        public byte[] Anchor { get => CollectionURI.ToSHA256(); }

        /// <summary>
        /// Defines the content type designator for GSM group membership certificate publication attachments.
        /// </summary>
        public string GroupCertificateAttachmentContentType { get => "quasadex/group-cert-4535-09"; }

        /// <summary>
        /// Specifies the attachment content type designator of group quorum data.
        /// </summary>
        public string GroupQuorumACT { get => "quasadex/group-quorum-4538-05"; }

        /// <summary>
        /// Defines the springboard anchorage URI of the collection.
        /// </summary>
        public string CollectionURI { get; set; }

        /// <summary>
        /// (OPTIONAL) Specifies the repository locator.
        /// </summary>
        public IRepositoryLocator Repository { get; set; }

        /// <summary>
        /// (OPTIONAL) Specifies the actor instance.
        /// </summary>
        public ISecurityContext Actor { get; set; }
        
        /// <summary>
        /// (OPTIONAL) Specifies the manifest cache.
        /// </summary>
        public IManifestCache ManifestCache { get; set; }

        /// <summary>
        /// (OPTIONAL) Specifies the certificate resolver role.
        /// </summary>
        public ICertificateResolver Resolver { get; set; }

        /// <summary>
        /// Specifies the repository access context using the local actor.
        /// </summary>
        public IRepositoryAccessContext RAC { get => new SimpleRepositoryAccessContext(Actor); }

        /// <summary>
        /// Creates a new group security mapper.
        /// </summary>
        public GroupSecurityMapper()
        {
        }

        #region debug

        /// <summary>
        /// Specifies if debug tracing is enabled for the current class.
        /// </summary>
        protected bool Verbose { get => ClassTrace.IsTraceEnabled(typeof(GroupSecurityMapper)); }

        /// <summary>
        /// Returns the name of the current object.
        /// </summary>
        /// <returns></returns>
        public override string ToString() => GetType().Name;

        /// <summary>
        /// Emits a trace message if the current condition is satisfied.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        [Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object [] data)
        {
            // Forwards to the severity overload at Debug level; because both overloads are
            // Conditional("DEBUG"), release builds drop the call and the evaluation of its
            // arguments.
            if (condition)
                Trace(true, LogSeverity.Debug, message, data);
        }

        /// <summary>
        /// Emits a trace message if the current condition is satisfied.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="severity"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        [Conditional("DEBUG")]
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            // The severity argument is not passed to the log entry, which is always created
            // through Log.CreateDebug.
            if (condition)
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        /// <summary>
        /// Emits a warning message if the current condition is satisfied.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        [Conditional("DEBUG")]
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        /// <summary>
        /// Emits a warning message if the current condition is satisfied.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="message"></param>
        protected void Check(bool condition, string message)
        {
            // A failed check always throws, but the warning and its stack trace are only emitted
            // in DEBUG builds, since Warning is conditional.
            if (!condition)
            {
                Warning(true, message, Log.GetStackTrace());
                throw new ApplicationException(message);
            }
        }

        #endregion

        /// <summary>
        /// Extracts the current group security status.
        /// </summary>
        /// <returns></returns>
        public async Task<GroupSecurityStatus> GetStatus()
        {
            // Builds the status from three independent reads: the anchor digest, the quorum (null
            // when none has been published) and every certificate entry converted in parallel.
            GroupSecurityStatus result = new GroupSecurityStatus();

            result.Anchor = this.Anchor;
            result.Quorum = await ReadGroupQuorum();

            GroupCertificateCollection gcc = await ReadGroupCertificates();

            result.Certificates = (await ConvertCertificates(gcc)).ToList();
            return result;
        }

        /// <summary>
        /// Extracts the group membership status of the calling actor.
        /// </summary>
        /// <returns></returns>
        public async Task<IGroupMemberStatus> GetMemberStatus()
        {
            // Uses the same entry selection as Apply, so the reported status matches the CPK that
            // Apply would use.
            var existing = await ReadGroupCertificates();
            var mstatus = await ExtractMemberStatus(existing);

            return mstatus;
        }

        /// <summary>
        /// Evaluates the participants described by the specified group, enumerates publishings related to the calling actor,
        /// and publishes all missing actor membership certificates.
        /// Publishes CPK wrap to all participants.
        /// </summary>
        /// <param name="sgroup"></param>
        /// <returns></returns>
        public async Task Apply(SharingGroup sgroup)
        {
            ICollectionProtectionKey cpk = null;

            // Check on self != null must run before the role check on the next line, which
            // dereferences self.
            var self = sgroup.GetParticipant(Actor.UserName);

            Check(self != null, "E4538-12: actor must be participant.");
            Check(self.Role == SharingRole.Owner, "E4538-13: actor must be in owner-role.");

            GroupQuorumData quorum = await ReadGroupQuorum();

            // The first owner to apply creates the quorum; WriteGroupQuorum reads it back, so the
            // owner list comes from the actual signatures.
            if (quorum == null)
                quorum = await WriteGroupQuorum();

            var existing = await ReadGroupCertificates();

            Trace(Verbose, $"M4535-19: DORLERIA group {Anchor.To20String()} existing certificates:", existing.ToDebugString());

            var memberstatus = await ExtractMemberStatus(existing);

            // With no CPK reachable for the actor, bootstrapping is allowed only for a quorum
            // signer, and only while no certificates exist. A non-signer, or any actor facing an
            // already populated group, is refused.
            if (!memberstatus.IsAvailable)
            {
                Trace(Verbose, $"M4538-15: collection CPK not found in group-member-publication ...");

                if (!quorum.OwnerUserNames.Contains(Actor.UserName))
                    throw new CollectionInaccessibleException("E4539-18: group inaccessible.");

                if (!existing.IsEmpty)
                    throw new CollectionInaccessibleException("E4536-09: group inaccessible.");

                var csp = new CollectionSecurityParameters();
                csp.CollectionURI = CollectionURI;
                csp.Repository = Repository;
                csp.AllowCreate = true;
                csp.Actor = Actor;

                // May create a new CPK for the collection; WasKeyCreated tells whether the key is
                // new or already existed.
                var colsec = await DORLERIASecurityOperations.AcquireCollectionSecurity(Actor, CollectionURI, Repository, true, null);

                cpk = colsec.CPK;

                Trace(Verbose, $"M4537-03: DORLERIA group {Anchor.To20String()} using CPK {cpk.KeyIdentifier.To20String()} {(colsec.WasKeyCreated ? "created" : "existing")}.");
            }
            else
                cpk = memberstatus.CPK;

            // Assigns an Action to each entry by comparing it with sgroup; the two filters below
            // select entries by that Action.
            existing.Apply(this, sgroup);

            Trace(Verbose, $"M4535-19: DORLERIA group {Anchor.To20String()} applicable certificates:", existing.ToDebugString());

            // Both branches above should yield a CPK, and every published entry needs one to
            // encode its cryptogram or key file.
            Check(cpk != null, "E4539-20: CPK required.");

            // These queries are deferred, so they see the Actions set by existing.Apply above and
            // are enumerated again by Any, Count and Select.
            var topublish = existing.Certificates.Where(c => c.Action == GroupCertificateAction.Publish);
            var toconceal = existing.Certificates.Where(c => c.Action == GroupCertificateAction.Conceal);

            if (topublish.Any())
            {
                Trace(Verbose, $"M4535-21: DORLERIA group {Anchor.To20String()} publishing {topublish.Count()} certificates ...");
                // Each PublishEntry task starts as Select is enumerated by WhenAll; all run
                // concurrently, and a failure surfaces when WhenAll is awaited, after every task
                // has finished.
                var tasks = topublish.Select(c => PublishEntry(c, cpk));

                await Task.WhenAll(tasks);
            }

            if (toconceal.Any())
            {
                Trace(Verbose, $"W4535-23: conceal {toconceal.Count()} group publications.");
                // Concealments run after all publications have completed, not concurrently with
                // them.
                var tasks = toconceal.Select(ConcealCertificate);
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Resolves a user's security context through Resolver. It throws when no resolver is set,
        /// rethrows the lookup's own error, and throws when the lookup returns no context.
        /// </summary>
        internal async Task<ISecurityContext> GetSecurity(string username, bool nothrow = false)
        {
            if (Resolver == null)
                throw new ArgumentException("E4536-10: certificate resolver unavailable.");

            var rlookup = await Resolver.Lookup(username);

            if (rlookup.Error != null)
                throw rlookup.Error;

            if (rlookup.Security == null)
                throw new ApplicationException("E4537-06: certificate not found.");

            return rlookup.Security;
        }

        internal ISecurityContext ResolveSigner(string username)
        {
            // Blocks on the asynchronous lookup; any failure is thrown wrapped in an
            // AggregateException by Task.Result.
            return GetSecurity(username, true).Result;
        }

        /// <summary>
        /// Only the first record of the first forward read batch counts as the quorum. Its content
        /// key becomes RefersToAnchorKey, and the user names of its signatures become the owner
        /// list that Apply checks.
        /// </summary>
        private async Task<GroupQuorumData> ReadGroupQuorum()
        {
            Repository.GetRepositoryService<IPublicationService>(out var publisher, Actor);

            var rparam = new PublicationReadParameters();
            rparam.Forward = true;
            rparam.AnchorKey = this.Anchor;
            rparam.ContentType = GroupQuorumACT;

            var enumerator = publisher.Read(rparam, null);
            var record = (await enumerator.ReadNext(0)).FirstOrDefault();

            if (record != null)
            {
                var result = new GroupQuorumData();

                result.RefersToAnchorKey = record.ContentKey;
                result.OwnerUserNames = record.Signatures.Select(s => s.UserName).ToList();
                Trace(Verbose, $"M4538-05: DORLERIA group {Anchor.To20String()} QUORUM found:", result.ToDebugString());
                return result;
            }

            Warning(Verbose, $"M4538-06: group QUORUM was not found.");
            return null;
        }

        private async Task<GroupQuorumData> WriteGroupQuorum()
        {
            Repository.GetRepositoryService<IPublicationService>(out var publisher, Actor);

            // A fresh random 32-byte content key gives each quorum write its own content identity.
            var contentkey = new byte[32];
            RandomNumberGenerator.Create().GetBytes(contentkey);

            var wparam = new PublicationWriteParameters();

            wparam.Anchors = new byte[][] { Anchor }.ToList();
            wparam.ContentType = GroupQuorumACT;
            wparam.ContentKey = contentkey;
            wparam.AttachmentIndex = "$";

            var presult = await publisher.Write(wparam);

            var result = await ReadGroupQuorum();

            return result;
        }

        /// <summary>
        /// Finds every publication with the group certificate content type under this anchor. Each
        /// manifest yields at most one entry, and manifests that fail validation are left out with
        /// a warning.
        /// </summary>
        private async Task<GroupCertificateCollection> ReadGroupCertificates()
        {
            var sresult = await new DORLERIA.Publications.SearchTask(Repository, RAC)
                .WithContentType(GroupCertificateAttachmentContentType)
                .WithAnchor(Anchor)
                .Start();

            var certificates = sresult.Manifests
                .SelectMany(ConvertToGroupCertificate)
                .ToArray();

            var result = new GroupCertificateCollection()
                .WithCertificates(certificates);

            return result;
        }

        /// <summary>
        /// Publishes the member's change set under this anchor, with access control and context
        /// index both keyed by the member's user name.
        /// </summary>
        private async Task<PublicationResult> PublishCertificate(GroupCertificateEntry c, ICollectionProtectionKey cpk)
        {
            var cset = await PopulateCertificateChangeSet(c, cpk);

            Trace(Verbose, $"M4963-04: publish group membership certificate to {c.UserName.Quote()}:", cset.ToDebugString());

            var result = await new PublishTask(cset, Repository, Actor, GroupCertificateAttachmentContentType)
                .WithAccessControl(c.UserName, PublicationPermission.None)
                .WithContextIndex(c.UserName)
                .WithAnchor(this.Anchor)
                .Start();

            return result;
        }

        /// <summary>
        /// Converts every header the entry holds into a publication result and detaches all of them
        /// with a single DetachTask.
        /// </summary>
        private async Task<PublicationResultCollection> ConcealCertificate(GroupCertificateEntry c)
        {
            IEnumerable<PublicationResult> prlist = c.AllHeaders.Select(p => PublicationOperations.ConvertPublicationHeaderToResult(p, Repository));

            var result = await new DetachTask(Actor)
                .WithPublications(prlist)
                .Start();

            return result;
        }

        /// <summary>
        /// The returned result is that of the certificate publication; for group entries, the
        /// encoded certificate is also registered at the repository, and that outcome is only
        /// logged.
        /// </summary>
        private async Task<PublicationResult> PublishEntry(GroupCertificateEntry c, ICollectionProtectionKey cpk)
        {
            var result = await PublishCertificate(c, cpk);

            if (c.IsGroup)
            {
                var sresult = await DORLERIA.Replication.GroupCertificateSupplier.RegisterGroupCertificate(Repository, Actor, c.EncodedCertificate);
                Trace(true, LogSeverity.Notice, $"E4964-03: group {CollectionURI.Quote()} membership {c.UserName.Quote()} registered at {Repository.Location.Quote()}:", sresult.ToDebugString());
            }

            return result;
        }

        /// <summary>
        /// Group entries are only logged here, and the method returns null for them; other entries
        /// are concealed.
        /// </summary>
        private async Task<PublicationResultCollection> ConcealEntry(GroupCertificateEntry c)
        {
            PublicationResultCollection result = null;

            if (c.IsGroup)
                Log.Restraint("E4964-03: TODO: apply group membership");
            else
                result = await ConcealCertificate(c);

            return result;
        }

        /// <summary>
        /// The change set always carries the encoded membership certificate as certificate.bin. For
        /// an ordinary member it adds the CPK encoded to the member's X.509 certificate as
        /// cryptogram.bin. For a built-in group it adds the raw key bytes as cpk.bin, which
        /// requires the CPK to be a symmetric key handle; any other CPK raises
        /// NotSupportedException.
        /// </summary>
        private async Task<ChangeSet> PopulateCertificateChangeSet(GroupCertificateEntry c, ICollectionProtectionKey cpk)
        {
            var manifest = XmlManifestFactory.Create("GroupMemberAdmission");

            manifest.SetPropertyText("Author", this.Actor.UserName);
            manifest.SetPropertyText("GroupURI", this.CollectionURI);
            manifest.SetPropertyText("Member", c.UserName);

            byte[] encodedgmc = c.EncodedCertificate;

            var csbuilder = new PublicationChangeSetBuilder(manifest);
            csbuilder.WithContent("certificate.bin", encodedgmc);

            if (!c.IsBuiltInGroup)
            {
                // c.Security is a task, so the member's context is resolved only when a cryptogram
                // must be built.
                var recipient = await c.Security;
                var usercertificate = recipient.GetX509Certificate2(false);
                var cryptogram = CPK_4536.Encode(cpk, usercertificate);

                csbuilder.WithContent("cryptogram.bin", cryptogram);
            }
            else if (cpk is ISymmetricKeyHandle cpkhandle)
            {
                Warning(true, $"R4963-03: sharing CPK to built-in group {c.UserName.Quote()}.");
                csbuilder.WithContent("cpk.bin", cpkhandle.GetKey());
            }
            else
                throw new NotSupportedException("E4963-09: CPK was not exportable.");

            var result = csbuilder.Result;

            // Parsing the certificate as BER is done only for the trace, and is skipped in release
            // builds with the rest of this conditional call.
            Trace(Verbose, $"M4535-20: DORLERIA group {Anchor.To20String()} member {c.UserName.Quote()} publication:",
                manifest.ToDebugString(),
                BERExtensions.ToPrettyString(BERNode.Parse(encodedgmc)),
                result.ToDebugString());

            return result;
        }

        private async Task<IGroupMemberStatus> ExtractMemberStatus(GroupCertificateCollection existing)
        {
            // Both checks throw ArgumentException before any entry is examined.
            if (ManifestCache == null)
                throw new ArgumentException("E4536-11: manifest cache required.");

            if (Actor == null)
                throw new ArgumentException("E4645-05: group security actor required.");

            // Candidates are tried in order: the actor's own name, then "public", then
            // "anonymous". For example, if the actor has no entry but "public" has one, the status
            // of the "public" entry is used.
            string [] actornames = new string[] { this.Actor.UserName, "public", "anonymous" };

            // OfType drops the null results of failed lookups, so gc is null only when none of the
            // three names has an entry.
            var gc = actornames.Select(a => existing.TryGetEntry(a)).OfType<GroupCertificateEntry>().FirstOrDefault();

            IGroupMemberStatus result = null;

            if (gc != null)
                result = await gc.GetStatus();

            else
                result = new GroupMemberStatus(GroupMemberDisposition.Unavailable);

            Trace(Verbose, $"M4536-07: DORLERIA group {Anchor.To20String()} CPK was {(result.CPK != null ? "found " + result.CPK.KeyIdentifier.To20String() : "not found")}.",
                new { Count = existing.Count, Users = existing.Certificates.Select(c => c.UserName).ToSeparatorList() }.ToDebugString(),
                Log.GetStackTrace());

            return result;
        }

        /// <summary>
        /// WhenAll returns results in the same order as gcc.Certificates, whatever order the
        /// conversions finish in.
        /// </summary>
        private async Task<GroupCertificateStatus[]> ConvertCertificates(GroupCertificateCollection gcc)
        {
            var tasks = gcc.Certificates.Select(c => ConvertCertificate(c));
            var results = await Task.WhenAll(tasks);

            return results;
        }

        private async Task<GroupCertificateStatus> ConvertCertificate(GroupCertificateEntry gcentry)
        {
            var mstat = await gcentry.GetStatus();

            var result = new GroupCertificateStatus();

            result.UserName = gcentry.UserName;
            result.PublicationTime = gcentry.PublicationTime;
            result.Data = mstat.Data;
            // Roles lists the role of each assertion in the member data, in assertion order.
            result.Roles = mstat.Data.Assertions.Select(a => a.Role).ToArray();

            return result;
        }

        /// <summary>
        /// As an iterator, the entry is constructed lazily while SelectMany enumerates. A
        /// constructor exception is logged and yields an empty sequence, so one invalid manifest
        /// does not abort the search.
        /// </summary>
        private IEnumerable<GroupCertificateEntry> ConvertToGroupCertificate(PublicationManifestHeader header)
        {
            GroupCertificateEntry result = null;

            try
            {
                result = new GroupCertificateEntry(this, header);
            }
            catch (Exception ex)
            {
                Warning(true, $"W4535-12: GSM attachment validation error: {ex.Message}", ex);
            }

            if (result != null)
                yield return result;
        }

        private bool IsGroupAdministrator(GroupCertificateEntry certificate)
        {
            // Administrator and the roles above it count as administrator.
            return certificate.Role >= SharingRole.Administrator;
        }
    }
}
