/*
 * Answers certificate lookups for a username by handing each call to a fresh LookupContext over
 * the shared collection manager. The certificate manager and manifest cache are read through that
 * manager on each access. Trace switches come from class trace flags. Check turns a false
 * condition into an ApplicationException, with a default message when none is given.
 */
using DORLERIA.Changes;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Security.Data;
using DORLERIA.Security.Resolver;

using Common;

using Security.Certificates;
using Security.Context;

using global::System;
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Linq;
using global::System.Runtime.Serialization;
using global::System.Threading;
using global::System.Threading.Tasks;

namespace DORLERIA.Security
{
   /// <exclude />
   public class DORLERIACertificateResolver :ICertificateResolver
   {
      protected ICertificateManager Certificates => Collections.Certificates;
      protected ICollectionManager Collections { get; }
      protected IManifestCache ManifestCache => Collections.ManifestCache;


      public DORLERIACertificateResolver(ICollectionManager collections)
      {
         // A null manager is rejected here, so every lookup and derived property can use
         // Collections without checks.
         this.Collections = collections ?? throw new ArgumentNullException("collections");
      }


      /// <summary>
      /// Verbose tracing also switches on warning and contact-tracking output, on top of their own
      /// flags.
      /// </summary>
      protected /*virtual*/ bool ShowWarnings =>
         Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAWarningsTraceFlag));


      protected /*virtual*/ bool ShowTracking =>
         Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAContactTrackingTraceFlag));


      protected bool Verbose =>
         ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateResolverTraceFlag));


      protected void Check(bool condition, string message = null)
      {
         if (!condition) {
            throw new ApplicationException(message ?? "E4510-17: certificate resolver check.");
         }
      }


      /// <summary>
      /// Each call gets its own LookupContext bound to the manager, username and optional
      /// parameters. The using block disposes it after the awaited search completes or throws, so
      /// no lookup state carries over between calls.
      /// </summary>
      public async Task<CertificateLookupResult> Lookup(string username, CertificateLookupParameters clp = null)
      {
      LookupContext lc;

         using (lc = new LookupContext(Collections, username, clp)) {
            return await lc.Search();
         }
      }




      /// <exclude />
      enum RetrievalState { undefined, initial, inventory, certificates, contactmanager, domain, repository, exhausted }
   }
}
