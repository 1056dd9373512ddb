/*
 * Captures publication frames under a directory named after a hash of the publication identifier.
 * Validation only traces the manifest and returns the base result.
 */
using System.Linq;

using Common;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;

using DRATAVEL.Publisher.Abstract;

namespace DRATAVEL.Publisher.Validators
   {
   internal class PublicationFrameValidator:ManifestValidator
      {
      public override string ContentType => "x-application/pub-4381-20-02";

      public override bool Validate(IManifestEntry entry, PublicationRecord pr)
         {
         var result = base.Validate(entry, pr);

         this.Trace(true, "R5160-07: @PublicationFrameValidator: TODO: validate:", entry.Manifest.ToDebugString());

         return result;
         }

      protected override string[] GetCapturePath(IManifestEntry entry)
         {
         // The identifier is hashed with SHA-256 and rendered by To20String. The path segment
         // therefore comes from the hash, not from the raw identifier text.
         var hash = GetPublicationIdentifier(entry).ToSHA256().To20String();
         var compo = PathBuilder.Parse($"@/publisher/frames/{hash}");

         return compo.ToArray();
         }
      }
   }
