/*
 * Wraps a publication manifest that is already in hand as an IPublicationSource so it can be
 * published again. Almost every property reads through to the wrapped manifest. The change set is
 * always empty, the manifest counts as loaded but not saveable, and collection security is off.
 * The only mutable state is the results array: SetPublications overrides what Publications
 * returns, and ReportPublication hands new results back to the manifest only if it is also an
 * editable template.
 */
namespace DORLERIA.Shell;

using System;
using System.Collections.Generic;
using System.Linq;

using Common;

using Abstract;
using Changes;
using Publications;
using Model;
using Publications.Data;
using Manifest;

public class ManifestPublicationSource : IPublicationSource
{
    /// <summary>
    /// Set once by the constructor and never null, so the pass-through properties can read it
    /// without checks.
    /// </summary>
    private IPublicationManifest M
    {
        get;
    }
    public IEnumerable<byte[]> Anchors
    {
        get => M.Anchors;
    }
    public global::Security.Context.ISecurityContext Author
    {
        get;
    }
    public bool CanManifestBeSaved
    {
        get => false;
    }
    public string ContentType
    {
        // The repository content type is derived from the manifest's template kind.
        get => PublicationOperations.GetManifestRepositoryContentType(M.Template);
    }
    public string CollectionURI
    {
        get => M.CollectionURI;
    }
    public string DisplayName
    {
        get => M.DisplayName;
    }
    public string Description
    {
        get => M.Description;
    }
    public ManifestKind Kind
    {
        get => M.Template;
    }
    public IPublicationManifest ManifestToPublish
    {
        get => M;
    }
    public DateTime PublicationDate
    {
        get => M.PublicationDate;
    }
    public string PublicationIdentifier
    {
        get => M.PublicationIdentifier;
    }
    public IEnumerable<PublicationResult> Publications
    {
        // Results given through SetPublications replace the manifest's own.
        get => _publications ?? M.Publications;
    }
    public PublicationACL AccessControl
    {
        get => M.AccessControl;
    }
    public ChangeSet ChangeSet
    {
        // The manifest is published again as it stands; it brings no changes of its own.
        get => new ChangeSet();
    }
    public string CollectionTemplate
    {
        get => M.CollectionTemplate.ToString();
    }
    public bool HasCollectionSecurity
    {
        get => false;
    }
    public SharingGroup Sharing
    {
        // Builds a new group on every read, and a null participant list gives an empty group.
        get => new SharingGroup().WithParticipants(M.Participants ?? Enumerable.Empty<SharingParticipant>());
    }
    public bool ParticipantNotificationRequired
    {
        get => M.Template.IsNotificationRequired();
    }
    public bool WasManifestLoaded
    {
        get => true;
    }
    /// <summary>
    /// Stays null until SetPublications is called, so Publications falls back to the manifest's
    /// list.
    /// </summary>
    private PublicationResult[] _publications;

    public IEnumerable<PublicationResult> GetNotifications(SharingParticipant sp)
    {
        return M.GetNotifications(sp);
    }
    public void SetPublications(IEnumerable<PublicationResult> existing)
    {
        // ToArray takes a snapshot, so later changes to the caller's sequence do not show through.
        // A null argument throws.
        _publications = existing.ToArray();
    }
    public void ReportPublication(PublicationResultCollection result, SharingParticipant sp = null)
    {
        // An editable manifest keeps the results, as the manifest builder's template does.
        (M as IPublicationManifestTemplate)?.SetPublications(result.Results, sp);
    }
    public IEnumerable<PublicationReference> References
    {
        get => M.References;
    }
    public IEnumerable<IRepositoryLocator> Repositories
    {
        // Each stored repository is resolved through RepositoryManager.Lookup lazily on every
        // enumeration. A null list returns null.
        get => M.Repositories?.Select(r => global::DORLERIA.Repositories.RepositoryManager.Lookup(r));
    }
    public ManifestPublicationSource(IPublicationManifest manifest, global::Security.Context.ISecurityContext author)
    {
        // A null manifest is rejected here; the author may be null.
        this.M = manifest ?? throw new ArgumentNullException(nameof(manifest));
        this.Author = author;
    }
}
