/*
 * Base for validators that store a published manifest entry under a directory chosen by each
 * subclass. Capture reads any manifest already at that directory, clones the incoming manifest,
 * keeps the stored publications and publisher info, increments the version, and writes the entry's
 * elements with a rewritten manifest.xml through Collections. It then returns the cache entry for
 * that path. Capture fills CapturePath, ExistingManifest, ManifestToCapture and ManifestToPublish,
 * and ReportPublications reuses CapturePath and ManifestToCapture, so Capture must run first.
 * Subclasses supply ContentType and GetCapturePath and may extend Validate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DRATAVEL.Diagnostics;
using DRATAVEL.Network.Abstract;
using DORLERIA;
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Security;
using DORLERIA.Streams;
using Security.Context;

namespace DRATAVEL.Publisher.Abstract
   {
   internal abstract class ManifestValidator
      {
      public abstract string ContentType { get; }

      public ICollectionManager Collections { get; set; }

      public ISecurityContext PublisherActor { get; set; }

      public IPublicationManifestTemplate ExistingManifest { get; protected set; }

      public IPublicationManifestTemplate ManifestToCapture { get; protected set; }

      public IPublicationManifestTemplate ManifestToPublish { get; protected set; }

      public string[] CapturePath { get; protected set; }

      public IFunctionCallContext FCC { get; set; }

      protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(CUBEPublisherValidatorTraceFlag));


      public override string ToString() => GetType().Name;


      /// <summary>
      /// Throws an ApplicationException when the expression is false. The default message names the
      /// validator through ToString, which gives the runtime type name.
      /// </summary>
      protected void Check(bool expression, string message = null)
         {
         if (!expression)
            {
            message = message ?? $"E4982-10: manifest validator [{this}] check failed.";

            throw new ApplicationException(message);
            }
         }

      protected void Trace(bool condition, string message, params object[] data)
         {
         if (condition)
            {
            Trace(true, LogSeverity.Report, message, data);
            }
         }

      /// <summary>
      /// The header shows the validator name left-aligned in a 30-character field, followed by the
      /// message. The data objects are attached to the log entry.
      /// </summary>
      protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
         {
         if (condition)
            {
            Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
            }
         }

      protected void Warning(bool condition, string message, params object[] data)
         {
         if (condition)
            {
            Trace(true, LogSeverity.Warning, message, data);
            }
         }

      /// <summary>
      /// The base check always returns true. Subclasses add their own checks on top of it.
      /// </summary>
      public virtual bool Validate(IManifestEntry entry, PublicationRecord pr)
         {
         bool result = true;

         return result;
         }

      public virtual async Task<IManifestEntry> Capture(IManifestEntry entry)
         {
         var manifest = entry.Manifest;

         var username = GetPublicationIdentifier(entry);

         //directory
         var path = GetCapturePath(entry);
         // Stored so that ReportPublications can later write manifest.xml back to the same
         // directory.
         CapturePath = path;

         //existing, if any

         var existing = GetManifest(CapturePath);

         ExistingManifest = existing;

         // ManifestToCapture is the copy that gets changed below and is then serialized as the
         // captured manifest.xml.
         ManifestToCapture = XmlManifestFactory.Clone(manifest);

         PublisherInfo pinfo;

         if (existing != null)
            {
            this.Trace(true, LogSeverity.Warning, "R4983-11: TODO: merge manifest:", existing.ToDebugString(), manifest.ToDebugString());

            // When a manifest is already stored, its publications replace the incoming ones and
            // its PublisherInfo is reused. The version therefore continues from the stored value.
            ManifestToCapture.SetPublications(existing.Publications, null);
            pinfo = existing.PublisherInfo;
            }
         else
            pinfo = new PublisherInfo();

         var publicationtime = UniqueTimeSource.GetUniqueTime();

         pinfo.PublisherName = PublisherActor.UserName;
         pinfo.PublicationTime = publicationtime;
         // If the stored version is 3, the captured manifest gets 4. A first capture gets the new
         // PublisherInfo's default Version plus one.
         pinfo.Version = pinfo.Version + 1;

         //interpolate the publisher's aspects

         ManifestToCapture.SetPublisherInfo(pinfo);

         //create and capture

         var elements = new List<Change>();

         // Each element named manifest.xml is replaced by the serialized ManifestToCapture, and
         // every other element passes through unchanged. If the entry has no manifest.xml element,
         // none is added.
         foreach (var c in entry.Self.Elements)
            {
            if (c.Name == "manifest.xml")
               elements.Add(GetManifestToCaptureElement());
            else
               elements.Add(c);
            }

         var cset = ChangeSetFactory.CreateChangeSet();
         
         cset = cset.WithElements(elements);

         // Every element is placed under the capture directory before the write. The change set
         // returned by Write is the one traced.
         cset = cset.PrependPath(path, Template.Original);
         cset = Collections.Write(cset);

         this.Trace(Verbose, "M4982-17: publisher capture change-set:", cset.ToDebugString());

         //spool and obtain a new, local manifest entry

         var result = await Collections.ManifestCache.GetEntry(path);

         // This is a filtered copy without the AccessControl and Publications elements; see
         // ShouldIncludeElement.
         ManifestToPublish = XmlManifestFactory.Clone(ManifestToCapture, p => ShouldIncludeElement(p));

         return result;
         }

      public virtual void ReportPublications(IEnumerable<PublicationResult> results)
         {
         // The reported results replace the publications on ManifestToCapture. Only manifest.xml
         // is then rewritten under the CapturePath set by Capture.
         ManifestToCapture.SetPublications(results, null);

         //file manifest.xml MUST be changed according to the publisher manifest

         var cset = ChangeSetFactory.CreateChangeSet();

         cset = cset.WithElement((GetManifestToCaptureElement()));

         cset = cset.PrependPath(CapturePath, Template.Original);
         cset = Collections.Write(cset);

         this.Trace(true, LogSeverity.Report, "M4984-07: publisher manifest " + ManifestToCapture.PublicationIdentifier.Quote() + " captured:", cset.ToDebugString());
         }

      protected virtual string GetPublicationIdentifier(IManifestEntry mentry)
         {
         var ident = mentry.Manifest.PublicationIdentifier;

         return ident;
         }

      protected abstract string[] GetCapturePath(IManifestEntry entry);

      /// <summary>
      /// Appends manifest.xml to the container path. Returns null when GetStats finds nothing, and
      /// otherwise parses the file; the using block disposes the stream.
      /// </summary>
      protected IPublicationManifestTemplate GetManifest(IEnumerable<string> container)
         {
         IPublicationManifestTemplate result = null;

         var mpath = container.Append("manifest.xml");

         var mstat = Collections.GetStats(mpath);

         if (mstat != null)
            {
            using (var stream = DORLERIAStreamFactory.OpenFile(mstat))
                result = XmlManifestFactory.Read(stream);
            }

         return result;
         }

      /// <summary>
      /// Serializes ManifestToCapture into memory and wraps it as a manifest.xml file element
      /// authored by the publisher.
      /// </summary>
      protected Change GetManifestToCaptureElement()
         {
         var ms = new MemoryStream();
         ManifestToCapture.Save(ms);
         // Rewinds to the start after Save. Without this the content would be read from the end of
         // the stream and come out empty.
         ms.Position = 0;

         var memstream = new AdHocStreamContent(ms, true);

         var result = ChangeSetFactory.File("manifest.xml", memstream).WithAuthor(PublisherActor.UserName);

         this.Trace(Verbose, "M4984-01: publisher *** MODIFIED *** manifest:", ManifestToCapture.ToDebugString());

         return result;
         }

      /// <summary>
      /// Decides by element name which parts of the manifest go into ManifestToPublish.
      /// AccessControl and Publications are left out; every other name is kept.
      /// </summary>
      protected virtual bool ShouldIncludeElement(string p)
         {
         bool result;

         switch (p)
            {
            case "AccessControl":
            case "Publications":
               result = false;
               break;

            default:
               result = true;
               break;
            }

         return result;
         }
      }
   }
