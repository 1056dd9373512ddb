using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Publications.Abstract;
using DORLERIA.Publications.Data;
using DORLERIA.Replication;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using DORLERIA.Streams;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;
using Common;
using Common.Logging;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Publications
{
    /// <summary>
    /// Publishes a change-set in three steps: dynamic content is copied to local storage, pending
    /// streams are uploaded, then the publication is written with its ACL, anchors, index and
    /// content type.
    /// </summary>
    public class PublishTask : PublisherTask<PublicationResult>
    {
        private PublicationACL _acl;
        /// <summary> Access Control List (ACL) as set by the client </summary>
        public PublicationACL AccessControl => _acl;

        public ISecurityContext AttachmentSigner { get; set; }
        public ChangeSet ChangeSet { get; }
        /// <summary> Publication content markup (repository .pcatt records) </summary>
        public IStreamLocator ChangeSetLocator { get; private set; }
        /// <summary> Publication indexing strings (repository .pcidx records) </summary>
        public string ContentIndex { get; private set; }
        /// <summary> Represents the Content-Type for the attachment written to the repository. </summary>
        public string ContentTypeAttachment { get; }
        public string DisplayName { get; set; }

        public string PublicationIdentifier { get; private set; }
        protected byte[][] ToBeReplaced { get; private set; }

        public PublishTask(ChangeSet cset, IRepositoryLocator repository, ISecurityContext security, string contenttype)
            : base(security, repository)
        {
            // A null change-set is rejected here, so Work can use ChangeSet without checking.
            ChangeSet = cset ?? throw new ArgumentNullException(nameof(cset));
            ContentTypeAttachment = contenttype;
            // Starts with an empty ACL; the WithAccess and WithAccessControl calls replace it with
            // a new ACL that includes each added entry.
            _acl = new PublicationACL();
        }

        public PublishTask WithAnchor(byte[] anchor)
        {
            AddAnchor(anchor);
            return this;
        }
        public PublishTask WithAnchors(IEnumerable<byte[]> anchors)
        {
            AddAnchors(anchors);
            return this;
        }
        /// <summary>
        /// Configure access permission for a registered user or a group.
        /// </summary>
        /// <param name="userorgroupname">Login name or a global group name.</param>
        /// <param name="permission">Empty for default permission</param>
        /// <example>v.WithAccess(&quot;manager@organization.example&quot;, &quot;verify&quot;)</example>
        /// <returns></returns>
        public PublishTask WithAccess(string userorgroupname, string permission = null)
        {
            // A null permission leaves the value at zero, which is the default permission
            // described in the remarks.
            var p = (PublicationPermission)0;
            // The text must match a PublicationPermission member name exactly, because TryParse is
            // called without ignoreCase.
            if (permission != null && !Enum.TryParse(permission, out p))
            {
                throw new ArgumentException("E4381-14: access permission " + permission.Quote() +
                    " was not supported.");
            }
            _acl = _acl.WithEntry(userorgroupname, p);
            return this;
        }
        public PublishTask WithAccessControl(PublicationACL acl)
        {
            // Merges the client ACL into the entries already configured instead of replacing them.
            _acl = _acl.Merge(acl);
            return this;
        }
        /// <summary>
        /// Use the WithAccessControl(PublicationACL) method to support client defined ACL
        /// </summary>
        /// <param name="username"></param>
        /// <param name="permission"></param>
        /// <returns></returns>
        /// <remarks>
        /// The configured permission will be combined with a default permission. The Read permission bit
        /// will always be set and Replace permission can be configured by other other means (e.g. group file).
        /// </remarks>
        public PublishTask WithAccessControl(string username, PublicationPermission permission)
        {
            _acl = _acl.WithEntry(username, permission);
            return this;
        }
        public PublishTask WithAttachmentSigner(ISecurityContext signer)
        {
            AttachmentSigner = signer;
            return this;
        }
        public PublishTask WithSignature()
        {
            return this;
        }
        /// <summary> Mirroring parameter. Latest publication is used if not set. </summary>
        public PublishTask WithPublicationIdentifier(string pid)
        {
            PublicationIdentifier = pid;
            return this;
        }
        /// <summary> Mirroring parameter. Latest publication is used if not set. </summary>
        public PublishTask WithToBeReplaced(IEnumerable<byte[]> contentkeys)
        {
            ToBeReplaced = contentkeys?.ToArray();
            return this;
        }
        /// <summary> Represents the table of contents for the publication. Vrfch not supported if not set. </summary>
        public PublishTask WithContextIndex(string argument)
        {
            ContentIndex = argument;
            return this;
        }

        /// <summary>
        /// Errors thrown in Work, including the content-type check, arrive through t.Exception and
        /// are passed to SetComplete instead of escaping Begin.
        /// </summary>
        public override void Begin() => Work().ContinueWith(t => SetComplete(t.Exception));
        private async Task Work()
        {
            // The content type is checked before any content is copied or uploaded, so a missing
            // type fails without side effects.
            base.Check(ContentTypeAttachment != null, "E4381-15: content-type required.");

            IPublicationService publisher;
            // Both services come from Repository, which requires exactly one configured
            // repository.
            this.Repository.GetRepositoryService<IPublicationService>(out publisher, this.Security);
            IStreamRepositoryAsync repository;
            this.Repository.GetRepositoryService<IStreamRepositoryAsync>(out repository, this.Security);

            // (1) content resolution

            ChangeSet pcset = await ChangeSet.PersistChangeSetToLocalCache();
            // The serialized change-set is itself a stream, so its locator joins the content
            // locators and is uploaded with them.
            IStreamLocator pcsetlocator = await PublicationFactory.SerializeChangeSetToLocator(pcset);

            ChangeSetLocator = pcsetlocator;

            // (2) resolve locators
            var scontents = pcset.ExtractStreamContents().ToList();

            // OfType drops the null locators that GetStreamLocator returns for sources not
            // starting with "~".
            var locators = scontents
                .Select(sc => sc.GetStreamLocator())
                .OfType<IStreamLocator>()
                .Concat(new[] { pcsetlocator })
                .ToList();

            var streams = new LocatorEnumerator().WithLocators(locators);
            var streamkeys = streams.GetRepositoryStreams().Select(s => s.StreamKey).ToList();

            this.Trace(Verbose, "M4381-09: found " + streamkeys.Count + " stream-keys.");

            // Head narrows the keys to the streams still pending upload, as the next trace shows,
            // so content already stored is not uploaded again.
            streamkeys = (await repository.Head(streamkeys)).ToList();

            this.Trace(Verbose, "M4381-10: found " + streamkeys.Count + " pending uploads.");

            Task<RepositoryUploadResult>[] uploads;
            // With nothing pending, no upload tasks are created and the publication is written
            // straight away.
            if (0 < streamkeys.Count)
            {
                uploads = streamkeys
                    .Select(s => new RepositoryStreamUploadTask(this.Repository, s, this.Security).Start())
                    .ToArray();

                this.Trace(Verbose, "M4381-07: waiting for " + uploads.Length + " upload task(s) ...");

                // Every upload must finish before the publication is written, so it never refers
                // to content that is not yet stored; a failed upload faults Work.
                await Task.WhenAll(uploads);
            }

            // (3) store the publication ...

            var pmheader = new PublicationManifestHeader
            {
                EncodedLocator = pcsetlocator.EncodedData,
                ContentType = "x-application/aonrpl-4271-07-03",
                PublicationKey = PublicationIdentifier?.ToSHA256(),
            };

            // PublicationKey is null when no publication identifier was set.
            var wparam = await PublicationFactory.GetPublicationWriteParameters(pmheader, _acl);
            // The attachment content type replaces the value produced from the manifest header.
            wparam.ContentType = ContentTypeAttachment;
            wparam.AttachmentIndex = ContentIndex;
            wparam.Anchors = Anchors;

            // (2,3) encode the publication parameters and publish the attachment

            this.Result = await publisher.Write(wparam, this.AttachmentSigner);

            this.Trace(Verbose, $"M4381-12: DORLERIA task PUBLISH change-set (XML):",
                pcset.ToDebugString(),
                pcsetlocator.ToDebugString(),
                wparam.ToDebugString(),
                Result.ToDebugString());

            // The result keeps the locally cached change-set, not the caller's original, so
            // callers see the rewritten content sources.
            this.Result.ChangeSet = pcset;
        }
        /// <summary>
        /// Walks the change tree depth-first and yields a locator for each stream content whose
        /// source resolves, warning about sources that do not.
        /// </summary>
        private IEnumerable<IStreamLocator> EnumerateLocators(IChangeContainer container)
        {
            if (container is Change c && c.Content is IStreamContent sc)
            {
                var locator = LocatorFormatter.FromSourceString(sc.Source, Repository);
                if (locator != null)
                    yield return locator;
                else
                    this.Warning(true, "W4381-06: content [" + sc?.ToString() + "] was not used.");
            }
            // The foreach casts each element to Change, so an element of another type throws
            // InvalidCastException.
            foreach (Change cc in container.Elements)
                foreach (var locator in EnumerateLocators(cc))
                    yield return locator;
        }
    }
}
