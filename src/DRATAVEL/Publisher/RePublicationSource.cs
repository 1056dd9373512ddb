/*
 * Presents an already captured manifest entry as an IPublicationSource so it can be published
 * again. Most descriptive values come straight from the entry's manifest, and the content type
 * comes from the validator. The change set is the entry's own elements, built once on first
 * access. Access control grants the publisher Write and gives "public" None. Publication results
 * are forwarded to the validator's ReportPublications, so that validator must already have run
 * Capture. Notifications and Publications are always empty, and reading Sharing throws.
 */
using System;
using System.Collections.Generic;
using Common;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Security;
using DORLERIA.Shell;
using DORLERIA.Extensions;
using DORLERIA.Repositories;
using DRATAVEL.Publisher.Abstract;
using Security.Context;

namespace DRATAVEL.Publisher
   {
   internal class RePublicationSource:IPublicationSource
      {
      /// <summary>
      /// Built on the first read of ChangeSet and reused after that; Lazy's default mode also makes
      /// that first build thread-safe.
      /// </summary>
      private readonly Lazy<ChangeSet> _changeset;

      public PublicationACL AccessControl { get; }

      public IEnumerable<byte[]> Anchors => OP.Anchors;

      public ISecurityContext Author => null;

      public bool CanManifestBeSaved => false;

      public ChangeSet ChangeSet => _changeset.Value;

      public string CollectionURI => null;

      public string ContentType => Validator.ContentType;

      public string DisplayName => OP.DisplayName;

      public string Description => OP.Description;

      public bool HasCollectionSecurity => false;

      public ManifestKind Kind => OP.Template;

      public IPublicationManifest ManifestToPublish => OP;

      /// <summary>
      /// Throws on every read, so callers must not ask this source for sharing information.
      /// </summary>
      public SharingGroup Sharing => throw new NotSupportedException();

      public bool ParticipantNotificationRequired => false;

      public string PublicationIdentifier => OP.PublicationIdentifier;

      public string CollectionTemplate => OP.CollectionTemplate.ToString();

      public DateTime PublicationDate => OP.PublicationDate;

      public IEnumerable<PublicationReference> References => OP.References;

      public IEnumerable<PublicationResult> Publications => new PublicationResult[0];

      public IEnumerable<IRepositoryLocator> Repositories { get; }

      public bool WasManifestLoaded => true;


      private IManifestEntry Entry { get; }
      private IPublicationManifest OP { get; }

      private ManifestValidator Validator { get; }


      public RePublicationSource(IManifestEntry mentry, ManifestValidator validator, IEnumerable<IRepositoryLocator> repositories, ISecurityContext publisher)
         {
         Entry = mentry;
         OP = Entry.Manifest;

         Validator = validator;
         Repositories = repositories;

         // The publisher's user name gets Write permission, and the "public" entry gets None.
         AccessControl = new PublicationACL().WithEntry(publisher.UserName, PublicationPermission.Write).WithEntry("public", PublicationPermission.None);

         _changeset = new Lazy<ChangeSet>(ValidateChangeSet);
         }

      /// <summary>
      /// The content is the entry's elements as they stand, with no path prefix and no manifest
      /// rewrite.
      /// </summary>
      private ChangeSet ValidateChangeSet()
         {
         //the change set is the content

         var result = ChangeSetFactory.CreateChangeSet().WithElements(Entry.Self.Elements);

         return result;
         }

      public IEnumerable<PublicationResult> GetNotifications(SharingParticipant sp)
         {
         return new PublicationResult[0];
         }

      /// <summary>
      /// Only result.Results is forwarded; the sharing participant argument is not used.
      /// </summary>
      public void ReportPublication(PublicationResultCollection result, SharingParticipant sp = null)
         {
         Validator.ReportPublications(result.Results);
         }

      public void SetPublications(IEnumerable<PublicationResult> existing)
         {
         Log.Restraint("R4983-04: TODO: @SetPublications: capture publisher publications");
         }
      }
   }
