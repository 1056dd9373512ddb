/*
 * Presents publication cache entries as a read-only file system. The root lists one directory per
 * entry, named by its Base32 content key, and each of those directories holds the entry's content
 * change set. Read does the work: it resolves the first path segment to an entry and hands the
 * remaining segments to ConvertToChange, which extracts and clones the requested subtree down to
 * the depth limit. Stats and OpenFile call Read with depth 0 to fetch a single node. Writing,
 * deleting, creating directories and listing files throw NotSupportedException.
 */
using DORLERIA.Changes;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DORLERIA.Publications
   {
   /// <summary>
   /// A projector giving read-only access to publication cache like a file-system.
   /// </summary>
   public class PublicationCacheProjector : IFileSystemProjector, INamespaceIO
      {
      string IFileSystemProjector.URI { get => "dorleria:search-results"; }

      /// <summary>
      /// Any read of this property throws.
      /// </summary>
      public string CollectionName { get => throw new NotSupportedException(); }

      /// <summary>
      /// There is no default repository; Read attaches the entry's repository locations to the
      /// returned change set instead.
      /// </summary>
      public IRepositoryLocator DefaultRepository { get => null; }
      public IFileSystemProjector FS { get => this; }

      protected int ID { get; }
      public INamespaceIO IO { get => this; }

      public PublicationCacheProjector()
         {
         // The allocated ID only distinguishes instances in ToString, which the trace header uses.
         this.ID = ObjectIDFactory.Allocate();
         }
      public override string ToString() => this.GetType().Name + "(" + ID.ToString() + ")";

      public bool Verbose => Common.ClassTrace.IsTraceEnabled(typeof(PublicationCacheProjector));

      /// <summary>
      /// Under Conditional("DEBUG"), calls are removed from non-DEBUG builds together with their
      /// argument expressions, so the message string built in Read is not evaluated there.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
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

      public void CreateDirectory(string pathspec)
         {
         throw new NotSupportedException(
            "E4544-05: publication cache does not allow writing.");
         }

      public IEnumerable<string> GetFiles(string pathspec)
         {
         throw new NotSupportedException();
         }

      public Change Stats(string pathspec)
         {
         Change result = null;
         try
            {
            // Depth 0 with IncludeSelf returns just the node. A missing entry or content path
            // raises FileNotFoundException, which is caught here and turned into a null result.
            result = this.Read(new ReadOptions(pathspec)
               {
               IncludeSelf = true,
               MaximumDepth = 0,
               }).Elements.FirstOrDefault();
            }
         catch (FileNotFoundException)
            {
            }
         return result;
         }

      public void Delete(string pathspec)
         {
         throw new NotSupportedException();
         }

      public Stream OpenFile(string pathspec, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite)
         {
         Stream result;
         ChangeSet cset = Read(new ReadOptions(pathspec)
            {
            IncludeSelf = true,
            MaximumDepth = 0,
            });
         // This is taken before the node is checked. It carries the entry's repository locations
         // only when the path named an entry.
         IRepositoryBindingSource bindingSource = cset.GetBindingSource();
         Change found = cset.Elements.FirstOrDefault();
         // Only a file node with stream content can be opened; directories, missing nodes and
         // other content kinds all throw FileNotFoundException.
         if (found?.Kind == Template.File && found.Content is IStreamContent)
            {
            result = DORLERIAStreamFactory.OpenFile(found, bindingSource);
            }
         else
            {
            throw new FileNotFoundException(
               "E4436-03: file " + pathspec.Quote() + " was not found.");
            }
         return result;
         }

      public ChangeSet Write(ChangeSet cset, WriteOptions options = null)
         {
         throw new NotSupportedException(
            "E4543-15: writing search-results is not supported.");
         }

      public ChangeSet Read(ReadOptions query = null)
         {
         query = query ?? new ReadOptions();
         // A missing MaximumDepth means unlimited. The depth counts levels below whatever node is
         // reported, and each self node that is included uses up one level.
         int depth = query.MaximumDepth ?? int.MaxValue;

         ChangeSet result = ChangeSetFactory.CreateChangeSet();
         IChangeContainer alfa = result;
         IEnumerable<string> path = query.Path;

         // An empty path is the cache root: an optional "~" directory that wraps one directory per
         // entry.
         if (!path.Any())
            {
            if (query.IncludeSelf)
               {
               Change folder = ChangeSetFactory.Directory("~");
               alfa.WithElement(folder);
               alfa = folder;
               // The "~" folder uses up a level, so with MaximumDepth 0 and IncludeSelf the depth
               // drops to -1 and only "~" is returned.
               depth -= 1;
               }
            if (0 <= depth)
               {
               // Each entry is converted with includeself true so that it appears as its own
               // key-named directory, which uses up a further level.
               alfa.WithElements(
                  from p in PublicationCache.GetEntries()
                  from c in ConvertToChange(
                     p, true, depth)
                  select c);
               }
            }
         else
            {
            // The first segment must be a Base32 content key; the remaining segments address
            // content inside that entry.
            byte[] key = Base32Encoding.GetBytes(path.First());
            PublicationEntry entry = PublicationCache.Lookup(key);
            if (entry != null)
               {
               path = path.Skip(1);
               // Only this branch attaches repository locations to the result, and OpenFile relies
               // on them through GetBindingSource.
               result.BindingSource = entry.ContentRepositories.Locations.ToList();
               alfa.WithElements(
                  ConvertToChange(
                  entry, query.IncludeSelf, depth, path));
               }
            else
               {
               throw new FileNotFoundException(
                  "E4543-16: publication-entry "+ key.ToBase32() +" was not found.");
               }
            }
         Trace(Verbose, "M4544-02: Path: " + query.Path.ToRootedPath()
            + ", IncludeSelf: " + query.IncludeSelf
            + ", Depth: " + depth, result.ToDebugString());
         return result;
         }

      /// <summary>
      /// Convert a publication entry (with its relative path) to one or more changes.
      /// </summary>
      private IEnumerable<Change> ConvertToChange(
         PublicationEntry pentry, bool includeself, int depth,
         IEnumerable<string> relpath = null)
         {
         // A scratch "$" directory collects the produced changes. Only its elements are returned,
         // so "$" itself never appears in the output.
         Change result = ChangeSetFactory.Directory("$");
         IChangeContainer alfa = result;

         if (relpath == null || !relpath.Any())
            {
            if (includeself)
               {
               Change alpha = ChangeSetFactory.Directory(pentry.ContentKey.ToBase32());
               // The entry directory is named by its Base32 key and takes its time from the header
               // of the latest publication record.
               alpha = alpha.WithChangeTime(pentry.Header.PublicationTime);
               alfa.AddElement(alpha);
               alfa = alpha;
               depth -= 1;
               }
            if (0 <= depth)
               {
               // Blocks on the entry's deferred change set; the first access reads and
               // deserializes the content.
               ChangeSet cset = pentry.Content.ChangeSet.Result;
               alfa.WithElements(cset.CloneElements(depth));
               }
            }
         else
            {
            ChangeSet cset = pentry.Content.ChangeSet.Result;
            // With a relative path, only the named change is used. With includeself it is returned
            // as a clone cut to the depth; otherwise only its children are returned.
            Change item = cset.ExtractChange(relpath);
            if (item != null)
               {
               if (includeself)
                  {
                  alfa.AddElement(item.Clone(depth));
                  }
               else
                  {
                  alfa.WithElements(item.CloneElements(depth));
                  }
               }
            else
               {
               throw new FileNotFoundException(
                  "E4544-05: publication content "
                  + relpath.ToPath().Quote()
                  + " not found.");
               }
            }
         return result.Elements;
         }
      }
   }
