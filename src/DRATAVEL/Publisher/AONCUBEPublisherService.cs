/*
 * Lazily builds a single shell program from this service's properties, connects it to the default
 * repository with retries and mounts its container archives. It then answers publication requests.
 * Accept loads the author's certificate and searches the request's repositories for the
 * publication identifier. For each found record that has a cached manifest entry, it runs a
 * validator chosen by the manifest template. The first record that validates is captured,
 * checksummed against its source repository and republished to the publisher's repository, signed
 * by PublisherActor. Errors from failed checks are gathered per request and returned in a failed
 * response.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Diagnostics;
using Common.Stateful;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Publisher.Abstract;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Converters;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Security;
using Security.Context;
using OP = DORLERIA.IPublicationManifest;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Model;
using DORLERIA.Streams;
using DORLERIA.Namespaces;

namespace DRATAVEL.Publisher
   {
   public class AONCUBEPublisherService:StatefulObject, ICUBE4981PublisherService,IDisposable
      {
      /// <summary>
      /// Holds the one build of the shell program. It is replaced only when an earlier build
      /// faulted or was cancelled, so a failed startup can be retried on a later access.
      /// </summary>
      private System.Lazy<Task<DORLERIAShellProgram>> _application;

      protected Task<DORLERIAShellProgram> Application => GetApplication();

      /// <summary>
      /// Returns the shared build task, starting it on first access. If that task faulted or was
      /// cancelled, CompareExchange installs a fresh Lazy only when no other caller has already
      /// done so. Re-reading _application then makes concurrent callers share the same new build.
      /// For example, if the repository stays unreachable for the first 30 seconds, the next Accept
      /// starts a whole new build instead of rethrowing the old error.
      /// </summary>
      private Task<DORLERIAShellProgram> GetApplication()
         {
         var lazy = _application;
         var task = lazy.Value;

         if (task.IsFaulted || task.IsCanceled)
            {
            Interlocked.CompareExchange(ref _application, new Lazy<Task<DORLERIAShellProgram>>(ValidateApplication), lazy);
            task = _application.Value;
            }

         return task;
         }

      public ISecurityContext PublisherActor { get; set; }

      public string RepositoryURI { get; set; }

      public string LocalCacheDirectory { get; set; }

      public string ConnectionString { get; set; }

      public bool EnableDiagnosticShell { get; set; }


      public AONCUBEPublisherService()
         {
         _application = new Lazy<Task<DORLERIAShellProgram>>(ValidateApplication);
         }

#region Implementation

      /// <summary>
      /// Verbose tracing is on when either the verbose flag type or this class itself has tracing
      /// enabled.
      /// </summary>
      protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CUBEPublisherVerboseTraceFlag)) || ClassTrace.IsTraceEnabled(typeof(AONCUBEPublisherService));

      /// <summary>
      /// The properties are read only here, so changes made after a successful build do not reach
      /// the running shell. The order matters: the remote shell is set up before connecting, and
      /// the mount runs only after the connection succeeds.
      /// </summary>
      private async Task<DORLERIAShellProgram> ValidateApplication()
         {
         var app = new DORLERIAShellProgram();
         app.Security = PublisherActor;
         app.DefaultRepository = RepositoryManager.Lookup(RepositoryURI);
         app.IsSilent = true;
         app.ConnectionString = ConnectionString;
         // Besides the shell's TLS handling, this flag is what lets CheckAuthor accept an author's
         // self-signed certificate.
         app.PromiscuousTls = ClassTrace.IsTraceEnabled(typeof(CUBEPublisherPromiscousTlsTraceFlag));

         app.CommandLineParameters.LocalCacheDirectory = LocalCacheDirectory;
         // The same directory serves as both the local cache and the container location.
         app.CommandLineParameters.ContainerLocation = LocalCacheDirectory;
         app.CommandLineParameters.EnableRemoteShell = "1";

         this.Trace(Verbose, "M5027-04: publisher application parameters:", app.CommandLineParameters.ToDebugString());

         if (EnableDiagnosticShell)
            app.InitializeRemoteShell();

         // Throws if no connection is made within about 30 seconds, which faults the build task so
         // GetApplication retries it later.
         await EstablishRepositoryConnection(app);

         //explicitly mount container archives

         await app.ExecuteAsync("mount");

         this.Trace(Verbose, LogSeverity.Report, "M4982-04: publisher application [" + app + "] ready.");

         return app;
         }

      /// <summary>
      /// Awaiting Application forces the build, so connection failures surface here. The status
      /// command runs only for a non-silent shell, and the build sets IsSilent to true.
      /// </summary>
      public async Task Initialize()
         {
         // PublisherActor must be set before this call, because its UserName is read directly.
         this.Trace(Verbose, "M5027-02: publisher initializing as " + PublisherActor.UserName.Quote() + ":", PublisherActor.ToDebugString());
         
         var app = await Application;

         if (!app.IsSilent)
            await app.ExecuteAsync(new ShellCommandParameters{CommandText = "status"});
         }

      /// <summary>
      /// The context must be an IFunctionCallContext, or the cast throws. The first record that
      /// passes its check ends the loop with "accepted", and later records are not examined. An
      /// exception from Republish propagates to the caller instead of producing a failed response.
      /// </summary>
      public async Task<PublisherResponse> Accept(object context, PublisherRequest request)
         {
         Exception error = null;
         var fcc = ((IFunctionCallContext)context);

         //application shell is the core product of the publisher

         var app = await Application;

         //a valid certificate with a public key is required

         CheckAuthor(app, request);

         //a response is required

         var response = new PublisherResponse();

         //repositories from the request

         var repositories = request.Repositories.Select(r => RepositoryManager.Lookup(r)).ToList();

         this.Trace(Verbose, "M4982-03: CUBE publisher catalog accept " + request.PublicationIdentifier.Quote() + ":", 
                        request.ToDebugString());

         //creates a new context for publication errors

         var pc = new PublicationContext(fcc);

         // Assigned inside the using block so the instruction context is disposed before the
         // per-record work starts.
         PublicationSearchResult searchresult;

         using(var ic = app.CreateInstructionContext())
            {
            var search = new SearchInstruction();
            search.Keywords.Add(request.PublicationIdentifier);
            search.Repositories.AddRange(repositories);

            await search.ExecuteAsync(ic);

            searchresult = search.Result;
            }

         //sort through candidate publications and republish when authentic

         foreach (var pr in searchresult.Publications)
            {
            // Records with no cached manifest entry are skipped and add no error.
            var mentry = await app.Workspace.ManifestCache.GetSearchEntry(pr.ContentKey);

            if(mentry != null)
               if(CheckSubmission(app, pc, pr, mentry))
                  {
                  // Republish fetches its own validator and may replace the entry through capture.
                  await Republish(fcc, mentry, pr);

                  response.Disposition = "accepted";
                  break;
                  }
            }

         if (response.Disposition == null)
            {
            // When nothing was found or nothing recorded an error, the aggregate is still built,
            // with no inner exceptions.
            error = new AggregateException("E4982-07: publication submission not accepted.", pc.Errors);
            response.ErrorMessage = error.ToSummaryString();
            response.Disposition = "failed";
            }

         // A failed disposition is logged as a warning and an accepted one as a report.
         this.Trace(Verbose, response.Disposition == "failed" ? LogSeverity.Warning : LogSeverity.Report, 
                        "M4982-03: CUBE publisher catalog response " + request.PublicationIdentifier.Quote() + ":", 
                        response.ToDebugString(),error);

         return response;
         }

#region Validation

      /// <summary>
      /// Reads the encoded certificate into a security context. When that certificate is
      /// self-signed and the shell runs with PromiscuousTls, its hash is registered as accepted
      /// with the protection validator, so later validation trusts it. Without a certificate it
      /// only warns and returns null.
      /// </summary>
      private ISecurityContext CheckAuthor(DORLERIAShellProgram app, PublisherRequest request)
         {
         ISecurityContext actor = null;

         if(request.EncodedCertificate!=null)
            {
            using (var s = new MemoryStream(request.EncodedCertificate))
               actor = app.Protection.Load(s);

            // Traced unconditionally, whatever the Verbose setting.
            this.Trace(true, "M5265-07: publication certificate " + actor.UserName.Quote() + " found:", 
                                actor.ToDebugString());

            //only a publisher in promiscuous (development) mode trusts an author's self-signed certificate unverified
            if(actor.IsSelfSigned && app.PromiscuousTls)
               {
               this.Trace(true, "M5265-09: DEVEL: accept self signed certificate " + actor.GetCertHash()?.ToString() + " for " + request.ManifestKind + " ...");

               app.Protection.Validator.SetAccept(actor.GetCertHash(), true);
               }
            }
         else
            this.Warning(true, "W5265-08: publication certificate was NOT specified.");

         return actor;
         }

      /// <summary>
      /// Issues "connect &lt;location&gt;" once a second until it succeeds or 30 seconds have
      /// passed. The time is checked before each attempt, so an attempt begun at 29.9 seconds still
      /// runs. If each attempt fails at once, there are roughly 30 attempts, each logged as a
      /// warning.
      /// </summary>
      private async Task EstablishRepositoryConnection(DORLERIAShellProgram app)
         {
         var retry = 0;
         var location = app.DefaultRepository.Location;

         var watch = Stopwatch.StartNew();

         var successful = false;

         while (!successful && watch.Elapsed.TotalSeconds < 30)
            {
            try
               {
               await app.ExecuteAsync("connect " + location);

               successful = true;
               }
            catch (Exception x)
               {
               this.Warning(true, "W5265-04: repository " + location.Quote() + " connection failed: " + x.Message, x);

               retry++;

               await Task.Delay(1000);
               }
            }

         if(!successful)
            throw new ApplicationException("E5265-05: repository " + location.Quote() + " is NOT available.");
         }

#endregion

      /// <summary>
      /// Returns false without recording an error when the entry has no manifest or the validator
      /// rejects it. Any exception, including an unsupported template kind from
      /// SelectManifestValidator, is pruned, logged and added to pc, and then also yields false.
      /// </summary>
      private bool CheckSubmission(DORLERIAShellProgram app, PublicationContext pc,PublicationRecord pr, IManifestEntry mentry)
         {
         var successful = false;

         var fcc = pc.FCC;

         //check publication result for a propert validator

         try
            {
            var manifest = mentry.Manifest;

            if (manifest != null)
               {
               // Identifies the manifest in traces by its identifier and its round-trip ("O")
               // formatted publication date.
               var ident = "(" + manifest.PublicationIdentifier + ", " + manifest.PublicationDate.ToString("O") + ")";

               this.Trace(Verbose, "R4982-02: CUBE publisher " + ident + " search result:", 
                                pr.ToDebugString(), mentry.ChangeSet.ToDebugString(), manifest.ToDebugString());

                  successful = SelectManifestValidator(fcc, app, manifest.Template).Validate(mentry, pr);
               }
            }
         catch (Exception x)
            {
            x = x.PruneToSignificant();

            this.Warning(true, "W4982-05: CUBE publisher submission check: " + x.Message, x);

            pc.ReportError(x);
            }

         return successful;
         }

      /// <summary>
      /// Runs capture, checksum and publish in order. dbgstage names the step reached, so the
      /// failure warning shows where it stopped. The entry returned by Capture is used from then
      /// on. Any failure is rethrown as an ApplicationException wrapping the original.
      /// </summary>
      private async Task Republish(IFunctionCallContext fcc, IManifestEntry mentry, PublicationRecord pr)
         {
         var dbgstage = "validation";

         //the stage and the manifest

         var app = await Application;

         ManifestValidator validator;
         IRepositoryLocator publisherrepository;
         IRepositoryLocator originalrepository;
         ChecksumInstruction checksum;
         RePublicationSource psource;

         string dbgpath;

         try
            {
            publisherrepository = RepositoryManager.Lookup(this.RepositoryURI);
            // The checksum runs against the repository the record came from, not the publisher's
            // own.
            originalrepository = RepositoryManager.Lookup(pr.RepositoryLocation);

            // A new validator instance, separate from the one used during CheckSubmission.
            validator = SelectManifestValidator(fcc, app, mentry.Manifest.Template);

            //allow the manifest validator to capture it in some collection

            dbgstage = "capture";

            mentry = await validator.Capture(mentry);

            dbgpath = mentry.Path.ToRootedPath();

            //update new container from optional source

            dbgstage = "checksum";

            using (var ic = app.CreateInstructionContext())
               {
               checksum = new ChecksumInstruction {Path = new PathSpecModel(mentry.Path,false)};

               checksum.Repositories.Add(originalrepository);
               // Content validation is switched on, so the checksum covers the content as well as
               // the path.
               checksum.ValidateContent = true;

               this.Trace(Verbose, "M5014-11: publish " + dbgpath.Quote() + " checksum on " + originalrepository.Location.Quote() +  " ...");

               await checksum.ExecuteAsync(ic);

               this.Trace(Verbose, "M5014-11: publish " + dbgpath.Quote() + " checksum successful:",
                              checksum.Result.ToDebugString());
               }

            //publish the resulting change set to the publisher repository

            dbgstage = "republish";

            // The change set is directed only at the publisher repository, with PublisherActor as
            // the actor.
            psource = new RePublicationSource(mentry, validator, new[] { publisherrepository }, this.PublisherActor);

            this.Trace(Verbose, "M5014-14: publish " + dbgpath.Quote() + " ...");

            await DORLERIAPublisher.Publish(psource, signer : PublisherActor);

            // After publishing, manifest.xml is read from the entry only so its text can go into
            // the notice trace.
            using(var s = await mentry.ReadContent(new[]{"manifest.xml"}))
            using (var r = new StreamReader(s))
               this.Trace(Verbose, LogSeverity.Notice, "M4983-02: CUBE publisher published " + mentry.Manifest.ManifestKindText.Quote() + " at  " + mentry.Path.ToRootedPath().Quote() + ":",
                              psource.ChangeSet.ToDebugString(), r.ReadToEnd());
            }
         catch (Exception x)
            {
            this.Warning(true, "E5155-12: CUBE publisher republication failed in state " + dbgstage + ":", x);

            throw new ApplicationException("E5155-12: CUBE publisher republication failed:",x);
            }
         }

      /// <summary>
      /// Maps the manifest template to a new validator: user, publication frame or repository; any
      /// other kind throws NotSupportedException. Each validator gets the shell workspace as its
      /// collections, plus the publisher actor and the call context.
      /// </summary>
      private ManifestValidator SelectManifestValidator(IFunctionCallContext fcc, DORLERIAShellProgram app, ManifestKind template)
         {
         ManifestValidator result;

         switch (template)
            {
            case ManifestKind.User:
               result = new Validators.UserManifestValidator();
               break;
            case ManifestKind.PublicationFrame:
               result = new Validators.PublicationFrameValidator();
               break;

            case ManifestKind.Repository:
               result = new Validators.RepositoryManifestValidator();
               break;

            default:
               throw new NotSupportedException("E4982-06: manifest kind " + template + " was not supported.");
            }

         result.Collections = app.Workspace;
         result.PublisherActor = PublisherActor;
         result.FCC = fcc;

         return result;
         }

#endregion

      /// <summary>
      /// Holds the state of one Accept call: its call context and the exceptions reported by
      /// CheckSubmission. Those exceptions become the inner exceptions of the failed response.
      /// </summary>
      private class PublicationContext
         {
         public IFunctionCallContext FCC { get; }

         public List<Exception> Errors { get; }

         public PublicationContext(IFunctionCallContext fcc)
            {
            FCC = fcc;
            Errors = new List<Exception>();
            }

         public void ReportError(Exception ex)
            {
            Errors.Add(ex);
            }
         }
      }
   }
