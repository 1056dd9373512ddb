/*
 * Validates user manifests and captures them under a directory named by the publication
 * identifier. Validate returns true only when the base check passes, the record holds a signature
 * by that user, a certificate loads, and exactly one repository is listed. Any exception is logged
 * as a warning and the result stays false.
 */
using System;
using System.Linq;
using Common;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Converters;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Streams;

using DRATAVEL.Publisher.Abstract;

using Security.Context;

namespace DRATAVEL.Publisher.Validators
   {
   internal class UserManifestValidator:ManifestValidator
      {
      public override string ContentType => "x-application/pub-4381-20-01";

      public override bool Validate(IManifestEntry entry, PublicationRecord pr)
         {
         bool result = false;

         var op = entry.Manifest;

         try
            {
            Check(base.Validate(entry, pr));

            var username = op.PublicationIdentifier;

            // The signature must come from a user whose name equals the manifest's publication
            // identifier.
            var signature = pr.Signatures.Where(s => s.UserName == username).FirstOrDefault();

            Check(signature != null, "E4982-11: signature required.");

            // Result blocks until the load finishes. A failure surfaces as an exception that the
            // catch below turns into a false result.
            var certificate = DORLERIACertificateLoader.LoadCertificate(this.Collections,entry,null).Result;

            Trace(Verbose, "R4982-14: TODO: certificate to be published:", certificate.GetX509CertificateCollection().ToDebugString());

            var repositories = op.Repositories.Select(RepositoryManager.Lookup).ToArray();

            // A manifest listing two repositories makes this Check throw, so Validate returns
            // false.
            Check(1 == repositories.Length,"E4982-15: LIMITATION: exactly one repository required.");

            result = true;
            }
         catch(Exception x)
            {
            x=x.PruneToSignificant();

            this.Warning(true, "W4982-12: user manifest publication validation error:", x);
            }

         return result;
         }

      protected override string[] GetCapturePath(IManifestEntry entry)
         {
         var username = GetPublicationIdentifier(entry);
         // The identifier is used directly as the last segment of the capture path.
         var compo = PathBuilder.Parse($"@/publisher/users/{username}");

         return compo.ToArray();
         }
      }
   }
