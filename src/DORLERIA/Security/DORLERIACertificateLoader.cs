/*
 * Loads a signing certificate from a user manifest entry. It tries the candidate dot-file names in
 * order, reads the first one whose change is user-visible, and passes that content to the
 * collection's certificate manager. It throws if the manifest is absent, is not a user manifest,
 * or produces no certificate.
 */
using Security.Context;

using System;
using System.IO;
using System.Threading.Tasks;
using Common;

using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Configuration;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using System.Linq;


namespace DORLERIA.Security
{
   public static class DORLERIACertificateLoader
   {
      /// <remarks>
      /// The candidate filenames searched for certificates
      /// </remarks>
      public static readonly string[] CandidateFileNames =
      {
         DORLERIAConfiguration.ManifestCertificateChainFileName, /* preferred */
         DORLERIAConfiguration.ManifestCertificateFileName,      /* obsolete */
      };


      /// <remarks>
      /// Loads publication designer's certificate chain from manifest "dot file".
      /// </remarks>
      public static async Task<ISecurityContext> LoadCertificate(
         this ICollectionManager collections,
         IManifestEntry          entry,
         IRepositoryLocator      repository = null)
      {
      ISecurityContext  certificateloaded = null;
      IPublicationManifest manifest = entry.Manifest
         ?? throw new ArgumentException("E4510-19: manifest unavailable.");

         // Any manifest kind other than User is rejected before any file is read.
         if (manifest.Template != ManifestKind.User) {
            throw new ArgumentException("E4510-18: user-manifest expected.");
         }

         foreach (string certfilename in CandidateFileNames) {
         string[] certpath = { certfilename };
         Change   change = entry.Self.ExtractChange(certpath);

            // A candidate whose change is not user-visible is skipped, so the next name in the
            // list is tried.
            if (! change.IsUserVisible()) {
               continue;
            }

            using (Stream content = await entry.ReadContent(certpath)) {
               certificateloaded = await collections.Certificates.LoadCertificateAsync(content);
            }

            // The first visible candidate ends the search, whether or not the certificate manager
            // returned a context.
            break;
         }

         // Reached when no candidate was visible or loading yielded null; the message lists every
         // candidate name.
         if (certificateloaded == null) {
            throw new FileNotFoundException($"E4510-20: certificate not found in files ({CandidateFileNames.ToSeparatorList()}).");
         }

         return certificateloaded;
      }
   }
}
