/*
 * Assembles a publication's change set. Callers add files or changes by name, and Result yields a
 * change set holding a manifest.xml generated from the supplied manifest, followed by the added
 * contents in the order they were added. The result is built lazily. Each accepted addition
 * replaces the Lazy, so the next Result access rebuilds it, manifest included. Names must be
 * unique: a caller-supplied manifest.xml is dropped silently, and other duplicates are dropped
 * with a warning.
 */
using DORLERIA.FileSystems;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using DORLERIA.Changes;
using DORLERIA.Extensions;

namespace DORLERIA.Publications
   {
   public class PublicationChangeSetBuilder
      {
      /// <summary>
      /// Replaced on each accepted addition, so a Result read earlier does not show later contents.
      /// </summary>
      private Lazy<ChangeSet> _result;
      public ChangeSet Result { get => _result.Value; }

      private readonly List<Change> _contents;
      /// <summary>
      /// Holds the names already accepted; a name is checked here before its content is stored.
      /// </summary>
      private readonly HashSet<string> _filenames;

      protected IPublicationManifest Template { get; }

      public PublicationChangeSetBuilder(
         IPublicationManifest argument)
         {
         this.Template = argument ?? throw new ArgumentNullException(nameof(argument));

         this._contents = new List<Change>();
         this._filenames = new HashSet<string>();

         // Creates the lazy result; it is built on the first Result access and rebuilt after
         // later additions.
         InvalidateResult();
         }

      /// <summary>
      /// Both are fixed at false, so the manifest trace never logs. AddContent's duplicate warning
      /// passes true directly and always logs.
      /// </summary>
      protected bool ShowWarnings { get => false; }
      protected bool Verbose { get => false; }

      public override string ToString()
         {
         return this.GetType().Name;
         }

      protected void Trace(bool condition, string message, params object[] data)
         {
         if (condition)
            {
            ILogMessageTemplate trace = Log.CreateDebug();
            trace.WithHeader("[{0,-30}] {1}", this, message);
            trace.WithData(data);
            trace.Submit();
            }
         }

      protected void Warning(bool condition, string message, params object[] data)
         {
         if (condition)
            {
            ILogMessageTemplate warning = Log.CreateWarning();
            warning.WithHeader("[{0,-30}] {1}", this, message);
            warning.WithData(data);
            warning.Submit();
            }
         }

      private void InvalidateResult()
         {
         // Discards any built result; the next Result access runs ValidateResult again.
         this._result = new Lazy<ChangeSet>(this.ValidateResult);
         }

      private ChangeSet ValidateResult()
         {
         ChangeSet result = ChangeSetFactory.CreateChangeSet();

         // The manifest is regenerated on every build, so a schema validation failure surfaces as
         // an exception from Result.
         using (DORLERIAStream manifest = new DORLERIAStream())
            {
            WriteManifestXML(manifest);
            WriteFile(result, "manifest.xml", manifest);
            }

         result = result.WithElements(this._contents);
         return result;
         }

      private bool AddContent(Change c)
         {
         bool result = false;
         // The name is reserved for the generated manifest, so a supplied one is ignored without a
         // warning and returns false.
         if (c.Name == "manifest.xml")
            {
            ;
            }
         else if (this._filenames.Add(c.Name))
            {
            this._contents.Add(c);
            result = true;
            InvalidateResult();
            }
         else
            {
            this.Warning(true,
               "W4964-13: element " + c.Name + " already exist, ignored.");
            }
         return result;
         }

      public PublicationChangeSetBuilder WithContent(
         string filename, Stream content)
         {
         using (DORLERIAStream buffer = new DORLERIAStream())
            {
            // Copies from the caller stream's current position to its end; the caller stream is
            // not disposed here.
            content.CopyTo(buffer);
            IStreamContent file = new DORLERIA4260Content(null, buffer.PersistedLocator);
            AddContent(ChangeSetFactory.File(filename, file));
            }
         return this;
         }

      public PublicationChangeSetBuilder WithContent(
         string filename, byte[] content)
         {
         // The byte array is wrapped in a stream and handled by the stream overload.
         using (MemoryStream buffer = new MemoryStream(content))
            {
            this.WithContent(filename, buffer);
            }
         return this;
         }

      public PublicationChangeSetBuilder WithContent(Change change)
         {
         this.AddContent(change);
         return this;
         }

      public PublicationChangeSetBuilder WithElementsOf(ChangeSet cset)
         {
         foreach (Change c in cset.Elements)
            {
            // Duplicates are skipped element by element, and the return values of AddContent are
            // ignored.
            this.AddContent(c);
            }
         return this;
         }

      private void WriteFile(ChangeSet cset, string filename, DORLERIAStream content)
         {
         IStreamLocator locator = content.PersistedLocator;
         IStreamContent file = new DORLERIA4260Content(null, locator);
         // Uses replace rather than add, so a rebuild overwrites any manifest.xml already present.
         cset.ReplaceElement(ChangeSetFactory.File(filename, file));
         }

      private void WriteManifestXML(Stream stream)
         {
         IPublicationManifest template = Template;
         // Validation runs before Save, so a schema failure throws before anything is written to
         // the output stream.
         template.ValidateSchema();

         using (Stream manifest = new MemoryStream())
            {
            template.Save(manifest);

            // The trace's ReadToEnd argument is evaluated even when Verbose is false, leaving the
            // stream at its end. The second rewind below is what lets CopyTo copy the data.
            manifest.Position = 0;
            this.Trace(
               this.Verbose, "M4382-16: generated 'manifest.xml' ["
               + template.Template + "] "
               + manifest.Length + " bytes:",
               new StreamReader(manifest).ReadToEnd());

            manifest.Position = 0;
            manifest.CopyTo(stream);
            }
         }
      }
   }
