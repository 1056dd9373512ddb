using DORLERIA.Publications.Abstract;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using Common;
using Security.Context;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Publications
{
    /// <summary>publishes a change-set notification to the channel described by the channel parameters.</summary>
    public class ChannelNotifyTask : PublisherTask<PublicationResult>
    {
        public PublicationACL ACL { get; }

        /// <summary>above context to "actor" is mandatory</summary>
        public ISecurityContext Actor { get; }

        protected ChannelParameters CP { get; }

        /// <summary>locator of the change-set that is announced by this publication.</summary>
        protected IStreamLocator ChangeSetLocator { get; }

        public string ContentIndex { get; set; }

        public string ContentTypeAttachment { get; set; }

        public DORLERIA.Security.IPublicationProtection Protection { get; }

        /// <summary>publications are uniquely identified by this string and, optionally, the timestamp it was created at.</summary>
        public string PublicationIdentifier { get; set; }

        /// <summary>optional, public domain source time of this publication. When createing a publication that will be updated on a periodic bases it is essential to use the same publication identified and time.</summary>
        public DateTime PublicationTime { get; set; }

        /// <summary>Constructs a new task given the channel parameters and actor.</summary>
        /// <param name="actor">the actor context</param>    
        public ChannelNotifyTask(
            ChannelParameters cp,
            ISecurityContext actor,
            IStreamLocator pcsetlocator, DORLERIA.Security.IPublicationProtection protection)
            : base(actor, cp.Repositories.First())
        {
            // cp must have at least one repository, because the base call uses First() and throws
            // otherwise.
            this.CP = cp;

            this.Actor = actor ?? throw new ArgumentNullException(nameof(actor));

            this.ChangeSetLocator = pcsetlocator;

            this.ContentIndex = ".";

            this.ContentTypeAttachment = "x-application/message-4530-05";

            // Read access is granted only to the channel's own security user.
            this.ACL = new PublicationACL().WithEntry(cp.Security.UserName, PublicationPermission.Read);

            this.Protection = protection;

            // The anchor is the SHA-256 of the channel URI, so every notification sent to the same
            // channel shares that anchor.
            this.AddAnchor(PublicationOperations.GetChannelURI(cp).ToSHA256());
        }

        /// <summary>asynchronously publish the change-set notification.</summary>
        public override void Begin()
        {
            Work().ContinueWith(t => this.SetComplete(t.Exception));
        }

        private async Task Work()
        {
            IPublicationService publisher;
            this.Repository.GetRepositoryService<IPublicationService>(out publisher, this.Security);

            // An unset time gets a unique time here. Setting the same identifier and time again
            // lets a periodic publication be updated.
            this.PublicationTime = default(DateTime) == this.PublicationTime
                ? UniqueTimeSource.GetUniqueTime()
                : this.PublicationTime;
            //
            // create a publication manifest for this publication;
            // 
            PublicationManifestHeader pmheader = new PublicationManifestHeader()
            {
                EncodedLocator = this.ChangeSetLocator.EncodedData,
                ContentType = "x-application/aonrpl-4271-07-03",
                PublicationKey = PublicationIdentifier?.ToSHA256(), // unique publication identifier
                PublicationTime = PublicationTime,
            };

            var wparam = await DORLERIA.Replication.PublicationFactory.GetPublicationWriteParameters(pmheader, ACL, this.Protection);
            // This overwrites the content type produced by the factory with the attachment type,
            // which is message-4530-05 by default.
            wparam.ContentType = ContentTypeAttachment;
            wparam.AttachmentIndex = ContentIndex;
            wparam.Anchors = this.Anchors;

            this.Result = await publisher.Write(wparam, Actor);

            this.Trace(this.Verbose,
                $"M4999-10: user {CP.Security.UserName.Quote()} advice {DigestFormatter.To20String(wparam.ContentKey)} delived" + (null == Protection ? " unprotected" : $" using [{Protection}]") + ":",
                pmheader.ToDebugString(),
                wparam.ToDebugString(),
                ChangeSetLocator.ToDebugString(),
                HexDump.Convert(wparam.Content, 16));
        }
    }
}
