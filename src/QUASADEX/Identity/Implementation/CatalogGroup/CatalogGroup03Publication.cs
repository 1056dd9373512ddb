/*
 * Creates and publishes the group's manifest. When loading finds no manifest, the group either
 * queues a PublishManifestEvent when CreateIf is set, or fails with PublicationNotFoundException.
 * Entering Publishing starts a pool-thread publish of the descriptor the state carries. Success
 * queues PublishCompleteEvent, which moves back to Loading so the published manifest is read back
 * from the catalog; failure queues an ErrorEvent. Current and CurrentVersion read the Ready state
 * and give null or the default DateTime in any other state.
 */
using Common;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

using QUASADEX.Identity.Groups;
using QUASADEX.StereoTypes;
using System.Threading.Tasks;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Commands.Publication.Roles;

using QUASADEX.Identity.Abstract;
using System.Linq;
using System;
using QUASADEX.Converter;
using System.Xml.Serialization;
using QUASADEX.Exceptions;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
    internal abstract class CatalogGroup03Publication : CatalogGroup02Catalog
    {
        protected sealed override IPublicationRecord Current => (State as Ready)?.PR;
        protected sealed override System.DateTime CurrentVersion => (State as Ready)?.Table?.LastModified ?? default;

        protected CatalogGroup03Publication(IExecutionTarget et) : base(et)
        {
            AddHandler<PublishManifestEvent>(ProcessPublishManifest);
            AddHandler<PublishCompleteEvent>(ProcessPublishComplete);
        }

        protected override void OnStateChanged(CatalogGroupState sold, CatalogGroupState snew)
        {
            base.OnStateChanged(sold, snew);

            switch (snew)
            {
                case NotFound n:
                    if (CreateIf)
                    {
                        QueueEvent(new PublishManifestEvent());
                    }
                    else
                    {
                        QueueEvent(new ErrorEvent(new PublicationNotFoundException("E3185-07: group manifest publication was not found.")));
                    }
                    break;

                case Publishing p:
                    Task.Run(() => PublishGroupManifestWork(p.Descriptor));
                    break;
            }
        }

        /// <summary>
        /// From NotFound a new manifest is built from scratch; from Ready the present table is
        /// republished.
        /// </summary>
        private void ProcessPublishManifest(PublishManifestEvent e)
        {
            switch (State)
            {
                case NotFound nf:
                    SetState(StartPublishing());
                    break;

                case Ready r:
                    SetState(StartPublishing(r.Table));
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        private void ProcessPublishComplete(PublishCompleteEvent e)
        {
            switch (State)
            {
                // Reloading after publishing brings the group back to Ready through the catalog
                // search, which then replays the parked waiters.
                case Publishing p:
                    SetState(new Loading());
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Descriptor order: stereotype, qualifier from Anchor, optional title, timestamp, one
        /// publisher element per manifest signer, then Elements. With a table source, its members
        /// are copied and its LastModified becomes the timestamp. With no source, a fresh unique
        /// time is used and the owner is added as a member with role group-owner.
        /// </summary>
        protected override PublicationDescriptor CreateGroupPublication(IMembershipTable source = null)
        {
            IQualifier pq;

            using (var ec = Target.CreateContext())
            {
                pq = CommonConverters.QualifierConverter.TranslateToQualifier(ec, Anchor);
                Trace($"using publication qualifier {pq.ToDebugString()}.");
            }

            var pd = new PublicationDescriptor();
            pd.Items.Add(new StereoTypeElement(new GroupManifest()));
            pd.Items.Add(pq);

            if (Label is String l)
            {
                pd.Items.Add(new TitleElement {Content = l}); 
            }

            var pt = new PublicationTimestampElement { TimeStamp = source?.LastModified ?? UniqueTimeSource.GetUniqueTime() };

            pd.Items.Add(pt);
            pd.Items.AddRange(ManifestSigners.Select(e => new PublicationIdentityElement(e).WithRole(new PublisherRole())));
            pd.Items.AddRange(Elements);

            if (source == null)
            {
                // For a new group, any existing signers must accept the owner; when there are
                // none, the owner is made a signer.
                if (ManifestSigners.Any())
                {
                    if (IsAcceptableManifestSigner(Owner) == false)
                    {
                        throw new InvalidOperationException($"E3185-17: catalog group [{this}] signer [{Owner}] was not acceptable.");
                    }
                }
                else
                {
                    AddManifestSigner(Owner);
                    // The signer elements were added from ManifestSigners before the owner joined
                    // it, so the owner's publisher element is added here directly.
                    pd.Items.Add(new PublicationIdentityElement(Owner.GetIdentityReference()).WithRole(new PublisherRole()));
                }
                pd.Items.Add(new GroupMemberDescriptor { Identity = Owner.GetIdentityReference() }.WithRole("group-owner"));
            }
            else
            {
                pd.Items.AddRange(source.GetMembers().Members);
            }
            return pd;
        }

        /// <summary>
        /// Runs on a pool thread, outside event processing. It reports only by queuing
        /// PublishCompleteEvent or ErrorEvent, and the latter moves the group to Failed and fails
        /// the parked waiters.
        /// </summary>
        protected void PublishGroupManifestWork(PublicationDescriptor source)
        {
            try
            {
                ValidateEventProcessing(false);

                // The owner gets owner access and the anonymous principal gets read access to the
                // published manifest.
                var pc = new CatalogPublishCommand()
                {
                    Destination = Catalog,
                    Signer = Owner,
                    Source = source,
                    ACL = new AccessControlSpecifier()
                        .WithAccess(Owner, new OwnerAccess())
                        .WithAccess("anonymous", new ReadAccess())
                };

                Trace($"publishing group manifest ...");
                Target.ExecuteExtract(out CatalogPublishResult ri, pc);
                Trace($"group manifest published {ri.ContentKey.Data.To7String()}.");

                QueueEvent(new PublishCompleteEvent());
            }
            catch (Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        /// <summary>
        /// Modified only in Ready, once a table change has marked it, until a commit or refresh
        /// publishes the change: the flag CommitChanges and Refresh go by.
        /// </summary>
        protected bool GetIsModified()
        {
            return (State as Ready)?.Modified == true;
        }
    }
}
