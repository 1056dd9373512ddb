/*
 * Captures repository manifests under a directory named after the host taken from their Location
 * property. Validate throws through Check if the base check fails, and otherwise returns true
 * after a trace.
 */
using System;
using System.Linq;
using Common;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Converters;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications.Data;

using DRATAVEL.Publisher.Abstract;

namespace DRATAVEL.Publisher.Validators
   {
   internal class RepositoryManifestValidator:ManifestValidator
      {
      public override string ContentType => "x-application/pub-4504-17-repository";

      public override bool Validate(IManifestEntry entry, PublicationRecord pr)
         {
         Check(base.Validate(entry, pr));

         this.Trace(true, LogSeverity.Restraint, "R5265-12: TODO: validate repository manifest to be published:", entry.Manifest.ToDebugString());

         return true;
         }

      protected override string[] GetCapturePath(IManifestEntry entry)
         {
         // A manifest without a Location property cannot be captured, because there is no host to
         // name the directory.
         var location = entry.Manifest.GetPropertyText("Location");

         if (location == null)
            throw new ArgumentException("E5265-10: missing 'Location' element.");

         // Only the host name is kept from the location.
         location = UriDiscriminator.GetHostName(location);

         // The host name becomes a path segment, so anything NameValidation rejects stops the
         // capture here.
         if (!NameValidation.ValidateHostName(location))
            throw new ArgumentException("E5265-11: hostname argument was not accepted.");
         
         var compo = PathBuilder.Parse($"@/publisher/repositories/{location}");

         return compo.ToArray();
         }
      }
   }
