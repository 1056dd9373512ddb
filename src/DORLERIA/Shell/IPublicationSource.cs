using System;
using System.Collections.Generic;
using Security.Context;

namespace DORLERIA.Shell
{
    using DORLERIA.Changes;
    using DORLERIA.Manifest;
    using DORLERIA.Publications;
    using DORLERIA.Publications.Data;

    /// <summary>
    /// Defines the interface that is responsible for providing data (content or metadata) to be published. 
    /// </summary>
    public interface IPublicationSource
    {
        /// <summary>
        /// Gets the access control data that is to be used for this publication.
        /// </summary>
        PublicationACL AccessControl
        {
            get;
        }

        /// <summary>
        /// Gets anchors that are to be used with the publication.
        /// </summary>
        IEnumerable<byte[]> Anchors
        {
            // Raw byte values; their format is defined by the consumer.
            get;
        }

        /// <summary>
        /// Gets the security context that is used to authorize the publication.
        /// </summary>
        ISecurityContext Author
        {
            get;
        }

        /// <summary>
        /// Gets a flag that indicates whether the manifest can be saved in the collection.
        /// </summary>
        bool CanManifestBeSaved
        {
            get;
        }

        /// <summary>
        /// Gets the changeset that describes the set of changes to be made by this publication.
        /// </summary>
        ChangeSet ChangeSet
        {
            get;
        }

        /// <summary>
        /// Gets the publication manifest that is to be published.
        /// </summary>
        IPublicationManifest ManifestToPublish
        {
            get;
        }

        /// <summary>
        /// Gets the existing collection's URI that is being updated.
        /// </summary>
        string CollectionURI
        {
            get;
        }

        /// <summary>
        /// Gets the template of the collection being added.
        /// </summary>
        string CollectionTemplate
        {
            get;
        }

        string ContentType
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        string Description
        {
            get;
        }

        /// <summary>
        /// Gets a flag that indicates whether the collection has its updated security tokens.
        /// </summary>
        bool HasCollectionSecurity
        {
            get;
        }

        /// <summary>
        /// Gets the template of the publication being used to publish the item.
        /// </summary>
        ManifestKind Kind
        {
            get;
        }

        /// <summary>
        /// The group whose participants the publication is shared with.
        /// </summary>
        SharingGroup Sharing
        {
            get;
        }

        /// <summary>
        /// Gets a flag that indicates whether any recipients need to be notified via message.
        /// </summary>
        bool ParticipantNotificationRequired
        {
            get;
        }

        /// <summary>
        /// Gets the official publication date.
        /// </summary>
        /// <value>The publication date.</value>
        DateTime PublicationDate
        {
            get;
        }

        /// <summary>
        /// Gets the standard URI for the publication that represents the items identity to clients and remote collections.
        /// </summary>
        string PublicationIdentifier
        {
            get;
        }

        /// <summary>
        /// Gets the context of the publication in terms of known publications results.
        /// </summary>
        IEnumerable<PublicationResult> Publications
        {
            get;
        }

        /// <summary>
        /// Gets the set of manifest references that intended to be included in this manifest.
        /// </summary>
        IEnumerable<PublicationReference> References
        {
            get;
        }

        /// <summary>
        /// Gets the set of target repositories identifying where this publication is to be applied; the manifest and changes are copied.
        /// </summary>
        IEnumerable<IRepositoryLocator> Repositories
        {
            get;
        }

        /// <summary>
        /// Gets a flag that indicates whether the manifest was sucessfully loaded.
        /// </summary>
        bool WasManifestLoaded
        {
            get;
        }

        /// <summary>
        /// Results for one participant, used when participant notification is required.
        /// </summary>
        IEnumerable<PublicationResult> GetNotifications(SharingParticipant sp);
        /// <summary>
        /// Replaces the known publications context read through Publications.
        /// </summary>
        void SetPublications(IEnumerable<PublicationResult> existing);
        /// <summary>
        /// sp is optional; when null the result is reported without a participant.
        /// </summary>
        void ReportPublication(PublicationResultCollection result, SharingParticipant sp = null);
    }
}
